/*
 * Encounter controller for a creature: after the base spawn it keeps the spawned creature entity,
 * sets up its stats, and reports alive only while that entity exists and is alive.
 */
using System.Linq;

namespace Encounters
{
    public class EncounterControllerCreature : EncounterController
    {
        protected GameEntities.GameEntityCreature _gameEntity = null;
        public GameEntities.GameEntityCreature GameEntityCreature => _gameEntity;
        public bool IsAlive => _gameEntity != null && _gameEntity.IsAlive;
        protected override void SpawnEncounterEntity()
        {
            base.SpawnEncounterEntity();
            // First() throws when the spawned entity has no GameEntityCreature component, so
            // creature prefabs must carry one.
            _gameEntity = _encounterGameEntity.GetComponents<GameEntities.GameEntityCreature>().First();
            _gameEntity.SetupStats(1);
        }
    }
}
