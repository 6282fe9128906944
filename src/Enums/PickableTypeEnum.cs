/*
 * Kinds of pickable, numbered 0 to 3, with NONE as the default.
 */
namespace Enums
{
    public enum PickableTypeEnum
    {
        NONE = 0,
        RESOURCE = 1,
        INVENTORY = 2,
        LOOT = 3,
    }
}
