/*
 * Two ways of combining: AND, which is zero and the default, and OR.
 */
namespace Enums
{
    public enum TutorialCombinationEnum
    {
        AND = 0,
        OR = 1,
    }
}
