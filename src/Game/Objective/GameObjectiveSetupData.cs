/*
 * Pairs a DungeonBoardManager reference with a dungeon level number in one value.
 */
using DecksOfCards;

namespace Game.Objective
{
    public struct GameObjectiveSetupData
    {
        public DungeonBoardManager DungeonBoardManager;
        public int DungeonLevel;
    }
}
