/*
 * Dungeon names by number; TEST_SIMPLE is the only one and is also the default, zero.
 */
namespace Enums
{
    public enum DungeonNameEnum
    {
        TEST_SIMPLE = 0,
    }
}
