using Encounters.SpawnLogics;

namespace Encounters
{
    /// <summary>
    /// One spawner's rolled result during a tile build, mutable so tile processors can replace it.
    /// </summary>
    public class EncounterSlot
    {
        private EncounterDefinition _selection;

        public EncounterSlot(EncounterSpawner spawner, EncounterDefinition selection)
        {
            Spawner = spawner;
            _selection = selection;
        }

        public EncounterSpawner Spawner { get; }
        /// <summary>
        /// Fixed spawners are never chosen by the density processor.
        /// </summary>
        public bool IsFixed => Spawner is EncounterSpawnerFixed;

        /// <summary>
        /// The rolled encounter. Processors replace it through SetSelection; a null selection, or
        /// one without a game-entity prefab, is what IsEmpty reports.
        /// </summary>
        public EncounterDefinition Selection => _selection;

        /// <summary>
        /// A definition without a game-entity prefab counts as empty, the same rule the director
        /// applies.
        /// </summary>
        public bool IsEmpty => _selection == null || _selection.GameEntityPrefab == null;

        public void SetSelection(EncounterDefinition selection)
        {
            _selection = selection;
        }
    }
}
