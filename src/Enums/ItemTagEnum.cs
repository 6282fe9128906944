/*
 * Item tag bit flags; an item can carry several, such as RESOURCE | NOT_SELLABLE, and NONE means
 * untagged.
 */
namespace Enums
{
    [System.Flags]
    public enum ItemTagEnum
    {
        NONE = 0,
        RESOURCE = 1 << 0,
        PRESTIGE = 1 << 1,
        EQUIPMENT = 1 << 2,
        ARTIFACT = 1 << 3,

        NOT_SELLABLE = 1 << 4,
        MISSION = 1 << 5,
    }
}
