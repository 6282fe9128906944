using UnityEngine;

namespace Encounters
{
    /// <summary>
    /// Per-spawn behavior override. Takes precedence; Unset falls through to
    /// GameEntity.Spawn's EncounterDefinition-vs-default resolution, which falls through
    /// again to field defaults.
    /// </summary>
    public class EncounterPropertyOverride : MonoBehaviour
    {
        // ***************
        // === Variables ===
        // ***************

        [SerializeField] protected TriState _autoTriggerOnExplore = TriState.Unset;
        /// <summary>
        /// Each TriState uses Unset as "no override"; only True or False take precedence over the
        /// resolution chain.
        /// </summary>
        [SerializeField] protected TriState _terminateOnTrigger = TriState.Unset;
        [SerializeField] protected TriState _blocksPassage = TriState.Unset;
        [SerializeField] protected TriState _blocksInternalConnections = TriState.Unset;
        [SerializeField] protected TriState _blocksExploration = TriState.Unset;
        [SerializeField] protected TriState _disableOnTerminate = TriState.Unset;

        /// <summary>
        /// Per-spawn override for autotrigger-on-exploration. Unset falls through to
        /// GameEntity.Spawn's EncounterDefinition / prefab / default resolution.
        /// </summary>
        public TriState AutoTriggerOnExplore => _autoTriggerOnExplore;
        /// <summary>
        /// Per-spawn override for whether triggering the encounter terminates it
        /// too (instead of only the player leaving). Unset falls through to resolution.
        /// </summary>
        public TriState TerminateOnTrigger => _terminateOnTrigger;
        /// <summary>
        /// Per-spawn override for whether the encounter sits on its spawner tile (blocks
        /// passage). Unset falls through to EncounterDefinition / prefab / default resolution.
        /// </summary>
        public TriState BlocksPassage => _blocksPassage;
        /// <summary>
        /// Per-spawn override for whether the encounter also seals its spawner tile's
        /// internal connections. Unset falls through to EncounterDefinition / prefab / default
        /// resolution.
        /// </summary>
        public TriState BlocksInternalConnections => _blocksInternalConnections;
        /// <summary>
        /// Per-spawn override for whether the encounter is opaque to exploration beyond its own
        /// host tile. Unset falls through to EncounterDefinition / prefab / default resolution.
        /// </summary>
        public TriState BlocksExploration => _blocksExploration;
        /// <summary>
        /// Per-spawn override for whether the encounter's sprite is swapped to its terminated look
        /// on termination. Unset falls through to the default resolution.
        /// </summary>
        public TriState DisableOnTerminate => _disableOnTerminate;

        /// <summary>
        /// Unset comes first so that the enum's default value means "no override".
        /// </summary>
        public enum TriState
        {
            Unset,
            True,
            False
        }
    }
}
