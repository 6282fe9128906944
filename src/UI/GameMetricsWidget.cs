/*
 * Shows one run metric as text, chosen by the serialized field. Awake builds a table of getter
 * lambdas. The lambdas read _gameMetrics only when invoked, so Refresh stores the collector's
 * current metrics before calling the getter for _field. Refresh runs on every enable, and may also
 * be called from outside.
 */
using Enums;
using Game;
using Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace UI
{
    public class GameMetricsWidget : MonoBehaviour
    {
        [SerializeField] private TMP_Text _text;

        [SerializeField] private GameMetricsField _field;
        private Dictionary<GameMetricsField, Func<string>> _getters;
        private GameMetrics _gameMetrics;

        private void Awake()
        {
            // Floors and shifted tiles come from the game context, not from the metrics object, so
            // they still need _gameMetrics set only to pass the null check in Refresh.
            _getters = new()
            {
                { GameMetricsField.TotalTilePlaced, () => _gameMetrics.TotalTilePlaced.ToString() },
                { GameMetricsField.TotalExploredTiles, () => _gameMetrics.TotalExploredTiles.ToString() },
                { GameMetricsField.TriggeredTraps, () => FilterInteractionByEncounterType(_gameMetrics.InteractedEntitiesByEntityId, EntityFamilyTypeEnum.TRAPS).ToString() },
                { GameMetricsField.DefeatedCreatures, () => FilterInteractionByEncounterType(_gameMetrics.InteractedEntitiesByEntityId, EntityFamilyTypeEnum.CREATURES).ToString() },
                { GameMetricsField.ExploredFloors, () => GlobalManager.GameContext.CompletedFloorCount.ToString() },
                { GameMetricsField.ShiftedTiles, () => GlobalManager.GameContext.DungeonShiftCount.ToString() },
            };
        }

        /// <summary>
        /// Sums interaction counts over entities whose id belongs to the family, e.g. {trapA: 2,
        /// goblin: 3, trapB: 1} with TRAPS gives 3. An empty dictionary gives 0.
        /// </summary>
        public static int FilterInteractionByEncounterType(
            Dictionary<Player.EntityInteractionContext, int> interactionData,
            EntityFamilyTypeEnum encounterFamily)
        {
            return interactionData
                .Where(kv => Helpers.GameEntityHelper.IsInFamily(kv.Key.GameEntityId, encounterFamily))
                .Sum(kv => kv.Value);
        }

        private void OnEnable()
        {
            Refresh();
        }

        public void Refresh()
        {
            _gameMetrics = GlobalManager.GameMetricsCollector.GameMetrics;

            if (_text == null || _gameMetrics == null)
            {
                Debug.LogWarning("GameMetricsWidget: _text or _gameMetrics is null, cannot refresh.");
                return;
            }

            // A _field value with no entry in the table throws KeyNotFoundException.
            _text.text = _getters[_field]();
        }
    }
}
