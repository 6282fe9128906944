/*
 * Decides whether the player may clear an encounter by asking the encounter itself.
 */
using DungeonTiles;
using Enums;
using Encounters;
using Game;
using Managers;
using Player;

namespace Helpers
{
    public class GameLogicHelper
    {
        public static bool EncounterCanBeCleared(EncounterController encounterController, GameContext gameContext)
        {
            // Encounters that do not implement IEncounterClearable are never clearable.
            return encounterController is IEncounterClearable clearable && clearable.IsClearableByPlayer();
        }
    }
}
