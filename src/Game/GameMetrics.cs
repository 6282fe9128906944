/*
 * Tallies per-run play metrics: how often each entity was interacted with per dungeon, which
 * entity killed the player, and tile counts. AddInteraction builds a context key from the entity
 * id and dungeon tag, then increments that key's count, starting a new key at one.
 */
using System.Collections.Generic;
using Enums;
using Player;
using UnityEngine;


namespace Game
{
    public class GameMetrics
    {
        private Dictionary<EntityInteractionContext, int> _interactedEntitiesByEntityId = new Dictionary<EntityInteractionContext, int>();
        /// <summary>
        /// Returns the live dictionary, not a copy, so callers can change the counts.
        /// </summary>
        public Dictionary<EntityInteractionContext, int> InteractedEntitiesByEntityId => _interactedEntitiesByEntityId;

        public GameEntityId KilledBy;
        public int TotalTilePlaced = 0;
        public int TotalExploredTiles = 0;

        public void AddInteraction(GameEntityId entityId, string dungeonTag)
        {
            EntityInteractionContext interaction = new EntityInteractionContext(entityId, dungeonTag);
            Debug.Log($"GameMetrics.AddInteraction: entityId={entityId} dungeon={dungeonTag}");

            if (_interactedEntitiesByEntityId.ContainsKey(interaction))
                _interactedEntitiesByEntityId[interaction]++;
            else
                _interactedEntitiesByEntityId[interaction] = 1;
        }
    }
}
