/*
 * Bit flags recording who died in a combat; both bits can be set together.
 */
namespace Enums
{
    [System.Flags]
    public enum CombatOutcomeEnum
    {
        NONE = 0,
        ATTACKER_DEAD = 1 << 0,
        DEFENDER_DEAD = 1 << 1,
    }
}
