/*
 * Adds no behaviour; it leaves only through the conditions and flags configured on GameState.
 */
namespace Game.States
{
    public class GameStateNextDungeonLevelStart : GameState
    {
    }
}
