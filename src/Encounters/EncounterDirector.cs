using System.Collections.Generic;
using Enums;
using Game;
using Helpers;
using Managers;
using UnityEngine;

namespace Encounters
{
    /// <summary>
    /// Reactive encounter director: a single, central, scene-scoped point every game-driven encounter
    /// spawn passes through. Event-driven, not tick-driven.
    ///
    /// Processors run in order, first hit wins: the scene's processors first, then the ones
    /// declared by the current game setup.
    /// </summary>
    public class EncounterDirector : MonoBehaviour
    {
        // ***************
        // === Variables ===
        // ***************

        [SerializeField] private EncounterDirectorProcessor[] _encounterDirectorProcessors = null;

        /// <summary>
        /// Set by the last Awake, so with two directors in a scene the later one replaces the
        /// earlier one.
        /// </summary>
        private static EncounterDirector _instance;

        // ***************
        // === Methods ===
        // ***************

        private void Awake()
        {
            _instance = this;
        }

        /// <summary>
        /// The single correction point, called for every game-driven paced encounter spawn.
        /// Runs the scene's processors in order then the global declared ones; first processor to
        /// return true wins.
        /// </summary>
        public static EncounterDefinition EvaluateSelectedEncounterDefinition(EncounterDefinition currentEncounter)
        {
            // An encounter without a game-entity prefab counts as nothing to spawn, and no
            // processor ever sees it.
            if (currentEncounter == null || currentEncounter.GameEntityPrefab == null)
            {
                return null;
            }

            // Scene processors run before the game setup's, so a scene-level hit hides the global
            // ones for this spawn.
            if (_instance != null && TryProcess(_instance._encounterDirectorProcessors, currentEncounter, out EncounterDefinition sceneProcessed))
            {
                return sceneProcessed;
            }

            GameSetupData gameSetupData = GlobalManager.GameManager.CurrentGameSetupData;
            if (gameSetupData != null && TryProcess(gameSetupData.EncounterDirectorProcessors, currentEncounter, out EncounterDefinition globalProcessed))
            {
                return globalProcessed;
            }

            return currentEncounter;
        }

        /// <summary>
        /// The tile hook: runs the game setup's tile processors once, over the slots a tile's
        /// rolling pass produced.
        /// </summary>
        public static void EvaluateTile(IReadOnlyList<EncounterSlot> slots)
        {
            // Tile processors come only from the game setup; the scene's director adds none.
            GameSetupData gameSetupData = GlobalManager.GameManager.CurrentGameSetupData;
            if (gameSetupData == null || gameSetupData.EncounterDirectorTileProcessors == null)
            {
                return;
            }

            foreach (EncounterDirectorTileProcessor tileProcessor in gameSetupData.EncounterDirectorTileProcessors)
            {
                // Null entries are skipped, so an unassigned array element in the setup does not
                // stop the rest.
                if (tileProcessor != null)
                {
                    tileProcessor.ProcessTile(slots);
                }
            }
        }

        /// <summary>
        /// Process each processor in order, first hit wins. Returns true and sets processedEncounter
        /// to the result of the first processor that returns true.
        /// </summary>
        private static bool TryProcess(
            IEnumerable<EncounterDirectorProcessor> processors,
            EncounterDefinition currentEncounter,
            out EncounterDefinition processedEncounter)
        {
            // The out value is assigned first, because a processor returning false may still have
            // written to it.
            processedEncounter = currentEncounter;

            if (processors == null)
            {
                return false;
            }

            foreach (EncounterDirectorProcessor processor in processors)
            {
                if (processor != null && processor.ProcessEncounter(currentEncounter, out processedEncounter))
                {
                    return true;
                }
            }

            // Put back after the loop so a processor that wrote its out value and returned false
            // cannot leak a change.
            processedEncounter = currentEncounter;
            return false;
        }
    }
}
