using GameEntities;
using UnityEngine;

namespace Encounters
{
    /// <summary>
    /// A processor run by EncounterDirector against every game-driven paced encounter spawn.
    /// The first processor, in order, to return true wins.
    /// </summary>
    public abstract class EncounterDirectorProcessor : MonoBehaviour
    {
        /// <summary>
        /// Processors own their transient state (if any). Returns true when the encounter is
        /// overridden by processedEncounter.
        ///
        /// When no processor returns true, the caller keeps the encounter it selected.
        /// </summary>
        public abstract bool ProcessEncounter(EncounterDefinition currentEncounter, out EncounterDefinition processedEncounter);
    }
}
