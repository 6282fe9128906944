/*
 * Hero identities listed out of value order, with COMMON at 4 and NONE at 0.
 */
namespace Enums
{
    public enum HeroId
    {
        COMMON = 4,
        ADVENTURER = 1,
        WITCH = 2,
        DRUID = 3,
        NONE = 0,
    }
}
