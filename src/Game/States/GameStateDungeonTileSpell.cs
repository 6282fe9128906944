/*
 * A state with an empty entry hook, so it leaves only through its base conditions.
 */
namespace Game.States
{
    public class GameStateDungeonTileSpell : GameState
    {
        public override void OnEnterLogic()
        {
        }
    }
}
