/*
 * Builds one telemetry snapshot per run from game events and from public calls, and keeps it in
 * _data for saving and restoring. Start subscribes to dispatcher and resource events and OnDestroy
 * removes them. Handlers do nothing until OnGameStart or ApplySnapshot fills _data. Alongside the
 * counters, ChestSeed holds a running 32-bit sum: SeedRolls starts it from the run id, gold and
 * XP. Draw then adds a RunSeedTable weight for each turn, kill, resource change, played card or
 * discard, with RngCalls counting the additions. ApplySnapshot restores a saved copy and switches
 * the sum off when its epoch no longer matches.
 */
using System;
using System.Collections.Generic;
using Cards;
using Combat;
using Enums;
using Events;
using Game;
using GameEntities;
using Helpers;
using Inventory;
using Managers;
using Player;
using UnityEngine;

namespace Telemetry
{
    public class RunTelemetryCollector : MonoBehaviour
    {
        public const string CauseEnemy = "enemy";
        public const string CauseTrap = "trap";
        public const string CauseCard = "card";

        private Game.Save.RunTelemetrySnapshot _data;

        public Game.Save.RunTelemetrySnapshot Data => _data;

        /// <summary>
        /// Reaches the collector through TelemetryManager rather than through a scene search.
        /// </summary>
        public static RunTelemetryCollector Current
        {
            get
            {
                // Returns null rather than throwing before GlobalManager exists or when no
                // TelemetryManager is set.
                if (GlobalManager.Instance == null) return null;
                TelemetryManager manager = GlobalManager.TelemetryManager;
                return manager != null ? manager.RunCollector : null;
            }
        }

        private void Start()
        {
            GameEventDispatcher.OnGameStart += OnGameStart;
            GameEventDispatcher.OnEncounterEnd += OnEncounterEnd;
            GameEventDispatcher.OnDamageDealt += OnDamageDealt;
            GameEventDispatcher.OnActionPointsChange += OnActionPointsChange;
            GameEventDispatcher.OnPlayedCard += OnPlayedCard;
            GameEventDispatcher.OnTrapJammed += OnTrapJammed;
            PlayerInstance.OnResourceChange += OnResourceChange;
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnGameStart -= OnGameStart;
            GameEventDispatcher.OnEncounterEnd -= OnEncounterEnd;
            GameEventDispatcher.OnDamageDealt -= OnDamageDealt;
            GameEventDispatcher.OnActionPointsChange -= OnActionPointsChange;
            GameEventDispatcher.OnPlayedCard -= OnPlayedCard;
            GameEventDispatcher.OnTrapJammed -= OnTrapJammed;
            PlayerInstance.OnResourceChange -= OnResourceChange;
        }

        private void Update()
        {
            if (_data == null || GlobalManager.Instance == null) return;

            GameContext game = GlobalManager.GameContext;
            if (game != null && game.GameIsInitialized)
                _data.PlaySeconds += Time.unscaledDeltaTime;
        }

        private void OnGameStart(GameStartEvent eventData)
        {
            _data = NewRunData();
        }

        private static Game.Save.RunTelemetrySnapshot NewRunData()
        {
            Game.Save.RunTelemetrySnapshot data = new Game.Save.RunTelemetrySnapshot
            {
                RunId           = Guid.NewGuid().ToString("N"),
                StartedAtUnixSeconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            };

            PlayerInstance player = GlobalManager.GameContext != null ? GlobalManager.GameContext.PlayerInstance : null;
            // Seeding runs before the player null check, so a run started without a player still
            // gets a live sum built from the run id alone.
            SeedRolls(data, player);

            if (player == null) return data;

            data.HeroId = player.HeroId;
            data.MaxActionPointsReached = player.CurrentActionPointMax;

            if (player.CardSet != null && player.CardSet.CardIdList != null)
            {
                // DeckAtStart keeps one entry per card copy, while DeckLevels keeps only the first
                // entry per distinct id; a deck holding A, A, B gives three DeckAtStart entries
                // and two DeckLevels entries.
                foreach (CardId cardId in player.CardSet.CardIdList)
                {
                    data.DeckAtStart.Add(cardId.ToString());
                    if (!data.DeckLevels.Exists(entry => entry.Id == cardId))
                        data.DeckLevels.Add(new CardLevelEntry { Id = cardId, Level = player.GetCardLevel(cardId) });
                }
            }
            // Set whenever a player exists, even if its card set was null and DeckLevels stayed
            // empty.
            data.HasDeckLevels = true;

            PlayerGearInventoryController gear = player.GearInventoryController;
            ItemContainer container = gear != null ? gear.ItemContainer : null;
            if (container != null)
            {
                for (int i = 0; i < container.SlotCount; i++)
                {
                    ItemSlot slot = container.GetSlot(i);
                    // Empty slots and stacks without a definition are skipped.
                    if (!slot.IsEmpty && slot.Stack.definition != null)
                        data.ArtifactsAtStart.Add(slot.Stack.definition.Id.ToString());
                }
            }

            return data;
        }

        private static void SeedRolls(Game.Save.RunTelemetrySnapshot data, PlayerInstance player)
        {
            uint seed = RunSeedTable.RunBase(data.RunId);
            if (player != null)
            {
                // uint arithmetic wraps modulo 2^32; e.g. gold 10 and XP 0 add Weight(SlotGold) ×
                // 10 and nothing for XP. A negative resource wraps through the cast as well.
                seed += RunSeedTable.Weight(RunSeedTable.SlotGold) * (uint)player.GetResource(ResourceTypeEnum.GOLD);
                seed += RunSeedTable.Weight(RunSeedTable.SlotPx)   * (uint)player.GetResource(ResourceTypeEnum.XP);
            }

            data.ChestSeed = seed;
            // RngCalls of 1 marks the sum as live; ClearRolls sets it to 0, and Draw then ignores
            // every later event.
            data.RngCalls  = 1;
            data.SeedEpoch = RunSeedTable.Epoch;
        }

        private static void ClearRolls(Game.Save.RunTelemetrySnapshot data)
        {
            data.ChestSeed = 0;
            data.RngCalls  = 0;
            data.SeedEpoch = 0;
        }

        private void Draw(uint amount)
        {
            if (_data == null || _data.RngCalls == 0) return;
            // Addition commutes, so ChestSeed depends on which draws happened and not on their
            // order; overflow wraps silently.
            _data.ChestSeed += amount;
            _data.RngCalls++;
        }

        public Game.Save.RunTelemetrySnapshot CaptureSnapshot()
        {
            if (_data == null) return new Game.Save.RunTelemetrySnapshot();
            // The JSON round trip hands back a separate object, so edits to it never reach the
            // live data; null data yields a fresh empty snapshot.
            return JsonUtility.FromJson<Game.Save.RunTelemetrySnapshot>(JsonUtility.ToJson(_data));
        }

        public void MarkDebug()
        {
            if (_data != null) _data.Debug = true;
        }

        public void ApplySnapshot(Game.Save.RunTelemetrySnapshot snapshot)
        {
            // Without a usable snapshot the current data is kept, or a new run is started, and
            // flagged partial. ResumeCount is set to 1 rather than incremented, and the sum is
            // switched off.
            if (snapshot == null || string.IsNullOrEmpty(snapshot.RunId))
            {
                if (_data == null) _data = NewRunData();
                _data.Partial     = true;
                _data.ResumeCount = 1;
                ClearRolls(_data);
                return;
            }

            // Copied through JSON so the live data never shares an object with the caller's
            // snapshot.
            _data = JsonUtility.FromJson<Game.Save.RunTelemetrySnapshot>(JsonUtility.ToJson(snapshot));
            _data.ResumeCount++;

            // A sum that was already off stays off. A sum written under a different
            // Application.version is also cleared, because its weights no longer match the current
            // table.
            if (_data.RngCalls == 0 || _data.SeedEpoch != RunSeedTable.Epoch)
                ClearRolls(_data);
        }

        private void OnEncounterEnd(EncounterEndEvent eventData)
        {
            // HasFlag accepts any outcome that includes DEFEATED, even combined with other flags;
            // only creatures add a kill and a kill draw.
            if (_data == null || !eventData.EncounterOutcome.HasFlag(EncounterOutcome.DEFEATED)) return;

            GameEntity entity = eventData.EncounterController != null ? eventData.EncounterController.EncounterGameEntity : null;
            if (entity != null && GameEntityHelper.IsInFamily(entity.ID, EntityFamilyTypeEnum.CREATURES))
            {
                _data.Kills++;
                Draw(RunSeedTable.Weight(RunSeedTable.SlotKill));
            }
        }

        public void RecordTurn()
        {
            Draw(RunSeedTable.Weight(RunSeedTable.SlotTurn));
        }

        private void OnResourceChange(PlayerResourceChangeEvent eventData)
        {
            int slot;
            switch (eventData.ResourceType)
            {
                case ResourceTypeEnum.GOLD: slot = RunSeedTable.SlotGold; break;
                case ResourceTypeEnum.XP:   slot = RunSeedTable.SlotPx;   break;
                default:                    return;
            }
            // Negative deltas wrap, so Weight × (uint)(-5) is the negation of Weight × 5 modulo
            // 2^32, and a loss of 5 gold cancels an earlier gain of 5. A zero delta adds nothing
            // but still counts as a call; Draw handles null data.
            Draw(RunSeedTable.Weight(slot) * (uint)eventData.Delta);
        }

        private void OnDamageDealt(DamageDealtEvent eventData)
        {
            // Only damage to the player is tracked, using the amount carried by the event.
            if (_data == null || !eventData.TargetIsPlayer || eventData.Damage == null) return;

            _data.DamageTaken += eventData.Damage.Amount;
            RememberDamageSource(eventData.Damage);

            PlayerInstance player = GlobalManager.GameContext.PlayerInstance;
            // HP at or below zero after this hit makes it the killing blow recorded in
            // GameMetrics.
            if (player != null && player.UnitHP <= 0)
                AssignKilledBy(eventData.Damage);
        }

        private void RememberDamageSource(Damage damage)
        {
            // Precedence: a hitting entity wins, then card damage, then the source enum's
            // lowercase name with an empty id.
            if (TryGetAttackerEntity(damage, out GameEntity attacker))
            {
                _data.LastDamageKind = GameEntityHelper.IsInFamily(attacker.ID, EntityFamilyTypeEnum.TRAPS)
                    ? CauseTrap
                    : CauseEnemy;
                _data.LastDamageId = attacker.ID.ToString();
                return;
            }

            if (damage.Source == DamageEventSourceEnum.CARDS)
            {
                _data.LastDamageKind = CauseCard;
                // Card damage is attributed to whatever object is currently being dragged; if that
                // is not a describable card, the id is empty.
                _data.LastDamageId = TryDescribeCard(GlobalManager.GameContext.DraggingEntityObject, out string cardId)
                    ? cardId
                    : string.Empty;
                return;
            }

            _data.LastDamageKind = damage.Source.ToString().ToLowerInvariant();
            _data.LastDamageId = string.Empty;
        }

        private static bool TryGetAttackerEntity(Damage damage, out GameEntity entity)
        {
            entity = null;
            if (damage.Attacker == null) return false;

            // GetComponentInParent checks the attacker's own GameObject first, then its ancestors.
            entity = damage.Attacker.GetComponentInParent<GameEntity>();
            return entity != null;
        }

        private static void AssignKilledBy(Damage damage)
        {
            GameMetricsCollector collector = GlobalManager.GameMetricsCollector;
            if (collector == null || collector.GameMetrics == null) return;

            // When no attacker entity is found, KilledBy keeps its previous value.
            if (TryGetAttackerEntity(damage, out GameEntity attacker))
                collector.GameMetrics.KilledBy = attacker.ID;
        }

        private void OnActionPointsChange(ActionPointChangeEvent eventData)
        {
            if (_data == null) return;

            PlayerInstance player = GlobalManager.GameContext.PlayerInstance;
            if (player != null)
                _data.MaxActionPointsReached = Mathf.Max(_data.MaxActionPointsReached, player.CurrentActionPointMax);
        }

        private void OnPlayedCard(PlayedCardEvent eventData)
        {
            if (_data != null && TryDescribeCard(eventData.PlayedCardObject, out string key))
            {
                Increment(_data.CardsPlayed, key);
                // The same CardId name is both the count key and the weight input, so playing
                // different cards adds different amounts.
                Draw(RunSeedTable.CardWeight(RunSeedTable.SlotPlay, key));
            }
        }

        private void OnTrapJammed(TrapJammedEvent eventData)
        {
            if (_data == null) return;

            // Creates the list when the snapshot has none.
            _data.TrapJams ??= new List<Game.Save.TrapJamEntry>();
            _data.TrapJams.Add(new Game.Save.TrapJamEntry
            {
                Card       = eventData.CardId.ToString(),
                Trap       = eventData.TrapEntityId ?? string.Empty,
                TrapDamage = eventData.TrapDamage,
                Turns      = eventData.Turns,
            });
        }

        /// <summary>
        /// Public entry point for discards; counts into CardsDiscarded and draws with SlotDiscard,
        /// otherwise matching OnPlayedCard.
        /// </summary>
        public void RecordDiscard(GameObject cardObject)
        {
            if (_data != null && TryDescribeCard(cardObject, out string key))
            {
                Increment(_data.CardsDiscarded, key);
                Draw(RunSeedTable.CardWeight(RunSeedTable.SlotDiscard, key));
            }
        }

        private static bool TryDescribeCard(GameObject cardObject, out string key)
        {
            key = null;
            // Fails for a null object, an object without CardController, a card with no
            // definition, or CardId.NONE.
            if (cardObject == null || !cardObject.TryGetComponent(out CardController controller)) return false;

            CardDefinition definition = controller.Card != null ? controller.Card.Definition : null;
            if (definition == null || definition.CardId == CardId.NONE) return false;

            key = definition.CardId.ToString();
            return true;
        }

        private static void Increment(List<Game.Save.CardCountEntry> counts, string key)
        {
            // Linear search; the first entry with a matching key is incremented, otherwise a new
            // entry starts at 1.
            foreach (Game.Save.CardCountEntry entry in counts)
            {
                if (entry.Key == key) { entry.Count++; return; }
            }
            counts.Add(new Game.Save.CardCountEntry { Key = key, Count = 1 });
        }
    }
}
