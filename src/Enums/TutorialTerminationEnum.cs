/*
 * How a tutorial ended; COMPLETED is zero and therefore the default.
 */
namespace Enums
{
    public enum TutorialTerminationEnum
    {
        COMPLETED = 0,
        SKIPPED = 1,
        FORCED = 2,
    }
}
