/*
 * Five verdicts on an exit path; NOT_APPLICABLE is zero and therefore the default.
 */
namespace Enums
{
    public enum ExitPathVerdictEnum
    {
        NOT_APPLICABLE = 0,
        CONNECTED = 1,
        OPEN = 2,
        CLOSED = 3,
        NOT_CONNECTED = 4,
    }
}
