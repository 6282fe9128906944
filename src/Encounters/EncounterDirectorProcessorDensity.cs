using System.Collections.Generic;
using Enums;
using Game;
using GameEntities;
using Helpers;
using Managers;
using UnityEngine;

namespace Encounters
{
    /// <summary>
    /// Keeps a floor of dungeon turns in between occurrences of what it watches.
    ///
    /// __Watched__ is the union of three ways to declare something worth watching, and a tile roll counts on ANY of them:
    ///   - a specific entity,
    ///   - a whole family,
    ///   - a cover: when the drought has expired, what is forced in instead is picked from the list
    ///     of covers, and its spawn is itself relevant, so it ends the drought.
    ///
    /// __Only what you declared as relevant can close a drought__, and everything else passes
    /// through without anybody noticing.
    /// </summary>
    public class EncounterDirectorProcessorDensity : EncounterDirectorTileProcessor
    {
        // ***************
        // === Serialized Properties ===
        // ***************

        [Tooltip("Entities whose spawn keeps the drought from building up.")]
        [SerializeField] private List<GameEntityId> _watchedEntityIds = new List<GameEntityId>();
        /// <summary>
        /// Any spawn from one of these families counts, matched through
        /// GameEntityHelper.TryGetFamily.
        /// </summary>
        [Tooltip("Families whose spawn keeps the drought from building up.")]
        [SerializeField] private List<EntityFamilyTypeEnum> _watchedFamilies = new List<EntityFamilyTypeEnum>();
        /// <summary>
        /// A drought of exactly this many turns already forces, because the check is sinceSpawn
        /// &lt; _maxTurns. With 7 and the last watched spawn on turn 10, the first tile built on
        /// turn 17 is forced.
        /// </summary>
        [Tooltip("Turns without a watched spawn after which the next tile built is forced.")]
        [SerializeField, Min(1)] private int _maxTurns = 7;
        /// <summary>
        /// Entries without a game-entity or controller prefab are ignored when picking.
        /// </summary>
        [Tooltip("What is forced, one picked at random. Its spawn ends the drought even if it is not watched.")]
        [SerializeField] private List<EncounterDefinition> _coverEncounters = new List<EncounterDefinition>();

        [SerializeField] private bool _debugLog = false;

        // ***************
        // === Methods ===
        // ***************

        public override void ProcessTile(IReadOnlyList<EncounterSlot> slots)
        {
            if (!IsConfigured())
            {
                return;
            }

            GameContext gameContext = GlobalManager.GameContext;
            // A floor with no watched spawn yet measures from the ledger's origin turn, the turn
            // the floor was entered on.
            int sinceSpawn = gameContext.GameTurnNumber - GetLastRelevantTurn(gameContext.EncounterSpawnLedger);

            if (sinceSpawn < _maxTurns)
            {
                if (_debugLog)
                {
                    Debug.Log($"ENCOUNTER DENSITY [{name}] : drought {sinceSpawn}/{_maxTurns} - nothing forced");
                }

                return;
            }

            // The tile already rolls something relevant, so nothing is replaced. The ledger
            // catches up only when that spawn is recorded.
            if (TileRollsRelevant(slots))
            {
                if (_debugLog)
                {
                    Debug.Log($"ENCOUNTER DENSITY [{name}] : drought {sinceSpawn}/{_maxTurns} - the tile rolls a watched encounter by itself");
                }

                return;
            }

            // With no random slot the drought stays expired, so the next tile built tries again.
            if (!TryChooseSlot(slots, out EncounterSlot chosenSlot))
            {
                if (_debugLog)
                {
                    Debug.Log($"ENCOUNTER DENSITY [{name}] : drought {sinceSpawn}/{_maxTurns} - forced, but the tile has no random spawner; next tile");
                }

                return;
            }

            // Only reached when IsConfigured found at least one usable cover, so the pick never
            // has an empty list to draw from.
            EncounterDefinition cover = PickCover();
            string rolled = chosenSlot.IsEmpty ? null : chosenSlot.Selection.GameEntityPrefab.name;

            // The rolled name is read before the selection is replaced.
            chosenSlot.SetSelection(chosenSlot.IsEmpty
                ? EncounterSubstitution.Fill(cover, chosenSlot.Spawner.gameObject)
                : EncounterSubstitution.Substitute(chosenSlot.Selection, cover));

            if (_debugLog)
            {
                Debug.Log($"ENCOUNTER DENSITY [{name}] : drought {sinceSpawn}/{_maxTurns} - forced {cover.GameEntityPrefab.name} "
                    + $"at {chosenSlot.Spawner.name}" + (rolled == null ? " (empty slot)" : $" in place of {rolled}"));
            }
        }

        /// <summary>
        /// False if there is nothing to watch or no usable cover at all.
        /// </summary>
        private bool IsConfigured()
        {
            // Guards against a value set below the inspector's Min(1) outside the inspector.
            if (_maxTurns < 1)
            {
                return false;
            }

            // At least one entity id or family must be watched; covers alone do not make the
            // processor active.
            if ((_watchedEntityIds == null || _watchedEntityIds.Count == 0)
                && (_watchedFamilies == null || _watchedFamilies.Count == 0))
            {
                return false;
            }

            if (_coverEncounters == null)
            {
                return false;
            }

            foreach (EncounterDefinition cover in _coverEncounters)
            {
                if (IsUsableCover(cover))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsUsableCover(EncounterDefinition cover)
        {
            return cover != null && cover.GameEntityPrefab != null && cover.EncounterControllerPrefab != null;
        }

        /// <summary>
        /// Most recent turn anything relevant spawned: the ledger's origin turn if nothing ever did.
        /// </summary>
        private int GetLastRelevantTurn(EncounterSpawnLedger ledger)
        {
            // The origin turn is the floor: a spawn recorded before it cannot pull the last
            // relevant turn earlier.
            int lastRelevantTurn = ledger.OriginTurn;

            foreach (GameEntityId entityId in _watchedEntityIds)
            {
                if (ledger.TryGetLastSpawnTurn(entityId, out int gameTurn) && gameTurn > lastRelevantTurn)
                {
                    lastRelevantTurn = gameTurn;
                }
            }

            foreach (EntityFamilyTypeEnum family in _watchedFamilies)
            {
                if (ledger.TryGetLastSpawnTurn(family, out int gameTurn) && gameTurn > lastRelevantTurn)
                {
                    lastRelevantTurn = gameTurn;
                }
            }

            // Covers count as watched, so a forced cover ends the drought even if neither its
            // entity nor its family is listed.
            foreach (EncounterDefinition cover in _coverEncounters)
            {
                if (TryGetEntityId(cover, out GameEntityId entityId)
                    && ledger.TryGetLastSpawnTurn(entityId, out int gameTurn)
                    && gameTurn > lastRelevantTurn)
                {
                    lastRelevantTurn = gameTurn;
                }
            }

            return lastRelevantTurn;
        }

        /// <summary>
        /// True if any rolled encounter of the tile is already relevant. Empty slots are not
        /// encounters and do not count.
        /// </summary>
        private bool TileRollsRelevant(IReadOnlyList<EncounterSlot> slots)
        {
            foreach (EncounterSlot slot in slots)
            {
                // Uses the same relevance test as the drought count, covers included.
                if (!slot.IsEmpty && TryGetEntityId(slot.Selection, out GameEntityId entityId) && IsRelevant(entityId))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsRelevant(GameEntityId entityId)
        {
            if (_watchedEntityIds.Contains(entityId))
            {
                return true;
            }

            // An entity without a known family can still be relevant through its id or a cover.
            if (GameEntityHelper.TryGetFamily(entityId, out EntityFamilyTypeEnum family) && _watchedFamilies.Contains(family))
            {
                return true;
            }

            foreach (EncounterDefinition cover in _coverEncounters)
            {
                if (TryGetEntityId(cover, out GameEntityId coverEntityId) && coverEntityId == entityId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Empty slot first; a full slot is only chosen when the tile has no empty random slot.
        /// Fixed spawners are never chosen, and level exits are never a valid victim: overwriting
        /// one would strand the level.
        /// </summary>
        private static bool TryChooseSlot(IReadOnlyList<EncounterSlot> slots, out EncounterSlot chosen)
        {
            List<EncounterSlot> emptySlots = new List<EncounterSlot>();
            List<EncounterSlot> fullSlots = new List<EncounterSlot>();

            foreach (EncounterSlot slot in slots)
            {
                // Slots without a spawner and fixed spawners are never candidates.
                if (slot.Spawner == null || slot.IsFixed)
                {
                    continue;
                }

                if (slot.IsEmpty)
                {
                    emptySlots.Add(slot);
                }
                else if (!TryGetEntityId(slot.Selection, out GameEntityId entityId) || !GameEntityHelper.IsLevelExit(entityId))
                {
                    fullSlots.Add(slot);
                }
            }

            // Full slots are considered only when no empty random slot exists.
            List<EncounterSlot> chosenSlots = emptySlots.Count > 0 ? emptySlots : fullSlots;
            // The int overload of Random.Range excludes its maximum, so every index from 0 to
            // Count-1 can come out.
            chosen = chosenSlots.Count > 0 ? chosenSlots[Random.Range(0, chosenSlots.Count)] : null;
            return chosen != null;
        }

        /// <summary>
        /// Cover is picked when the drought expires, so the same drought can be covered with a
        /// different encounter each time.
        /// </summary>
        private EncounterDefinition PickCover()
        {
            // Skip unusable entries rather than try another roll at random.
            List<EncounterDefinition> usableCovers = new List<EncounterDefinition>();

            foreach (EncounterDefinition cover in _coverEncounters)
            {
                if (IsUsableCover(cover))
                {
                    usableCovers.Add(cover);
                }
            }

            // Each usable cover has an equal chance. An empty list here would throw, which
            // IsConfigured keeps from happening.
            return usableCovers[Random.Range(0, usableCovers.Count)];
        }

        /// <summary>
        /// Id of the GameEntity on the definition's prefab; false if there is none.
        /// </summary>
        private static bool TryGetEntityId(EncounterDefinition definition, out GameEntityId entityId)
        {
            entityId = GameEntityId.NONE;

            if (definition == null || definition.GameEntityPrefab == null)
            {
                return false;
            }

            if (!definition.GameEntityPrefab.TryGetComponent(out GameEntity gameEntity))
            {
                return false;
            }

            entityId = gameEntity.ID;
            // An entity whose id is NONE counts as having no id.
            return entityId != GameEntityId.NONE;
        }
    }
}
