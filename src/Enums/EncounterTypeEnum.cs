/*
 * Encounter kinds with implicit values: NONE is 0, then ITEM 1 through SPROUT 7 in declaration
 * order, so moving a member renumbers the others.
 */
namespace Enums
{
    public enum EncounterTypeEnum
    {
        NONE = 0,
        ITEM,
        COMBAT,
        CREATURE,
        DOOR,
        TRAP,
        INTERACT,
        SPROUT
    }
}
