/*
 * Contexts for console variable writes; Any is zero and therefore the default.
 */
namespace Helpers
{
    public enum ConsoleVariableWriteContext
    {
        Any,
        Run,
        Menu,
    }
}
