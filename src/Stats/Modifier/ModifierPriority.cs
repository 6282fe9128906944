/*
 * Modifier stages numbered SET 0, ADD 1, MULTIPLY 2 and CAP 3.
 */
namespace Stats.Modifier
{
    public enum ModifierPriority
    {
        SET = 0,
        ADD = 1,
        MULTIPLY = 2,
        CAP = 3,
    }
}
