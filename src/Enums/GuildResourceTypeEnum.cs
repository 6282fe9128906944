/*
 * Guild resource kinds numbered 0 to 3, with NONE at zero.
 */
namespace Enums
{
    public enum GuildResourceTypeEnum
    {
        NONE = 0,
        GOLD = 1,
        CRYSTALS = 2,
        GEMS = 3,
    }
}
