/*
 * Tile sets numbered from 0; Base is zero and therefore the default.
 */
namespace Enums
{
    public enum TileSetEnum
    {
        Base = 0,
        DungeonSimple = 1,
        FantasticDungeon = 2,
    }
}
