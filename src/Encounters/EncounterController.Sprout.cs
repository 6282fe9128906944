/*
 * Tracks a sprout planted from a card. Its growth stage is derived from the turns elapsed since
 * planting, capped at a maximum and frozen once spent. Sprouts whose card effect fires every round
 * act through the static round-start walk, which sorts the due sprouts and withers each one that
 * has reached its max stage. Other effects fire once, when the encounter is triggered by
 * exploration. Turn-start events redraw the growth visual and value number, live description lines
 * report the stage or the turns left before withering, and the planting state round-trips through
 * the encounter snapshot.
 */
using System;
using System.Collections.Generic;
using Cards;
using Events;
using Game.Save;
using Sprouts;
using Visual;

namespace Encounters
{
    // the controller side of a planted sprout. Rooted to the parent dungeon tile through the
    // encounter chain; the turn-start walk lives on the controller and the Entity only renders.
    public class EncounterControllerSprout : EncounterController, GameEntities.IGameEntityLiveDescription
    {
        public const string StageTextKey = "ui_sprout_stage";
        public const string SpentTextKey = "ui_sprout_spent";
        public const string WithersInTextKey = "ui_sprout_withers_in";
        public const string WithersNextTurnTextKey = "ui_sprout_withers_next_turn";

        private Enums.CardId _cardId = default;
        private int _maxStage = 1;
        private int _plantedTurn = 0;
        /// <summary>
        /// -1 means not spent. Any value of 0 or more is the stage frozen when the sprout was
        /// spent, which CurrentStage then returns.
        /// </summary>
        private int _spentStage = -1;
        private bool _missingEffectLogged = false;

        public Enums.CardId CardId => _cardId;
        public int MaxStage => _maxStage;
        public bool Spent => _spentStage >= 0;
        // stage is derived from the game turn number since planting. Frozen once spent.
        public int CurrentStage
        {
            get
            {
                if (Spent) return _spentStage;
                // Example: planted on turn 3 with max stage 4, turn 5 gives stage 2, and turn 9
                // clamps to 4. A turn number before planting clamps to 0.
                return UnityEngine.Mathf.Clamp(Managers.GlobalManager.GameContext.GameTurnNumber - _plantedTurn, 0, _maxStage);
            }
        }

        protected override bool HideEntityWhenRestoredTerminated => false;

        public void Plant(Enums.CardId cardId, int maxStage, int plantedTurn)
        {
            _cardId = cardId;
            // Clamping to at least 1 keeps the stage range non-empty, so a sprout can always grow
            // to some stage and later wither.
            _maxStage = UnityEngine.Mathf.Max(1, maxStage);
            _plantedTurn = plantedTurn;
            // Replanting clears any earlier spent state.
            _spentStage = -1;
            RefreshVisual(false);
        }

        // explore-triggered effect. EVERY_ROUND effects are act-only: this trigger places nothing.
        protected override bool TriggerLogic(bool onExploration)
        {
            if (Spent) return false;

            int stage = CurrentStage;
            SproutEffect effect = ResolveEffect();
            // Every-round effects return false here and are left unspent, so they keep acting from
            // the round-start walk.
            if (effect != null && effect.FiringMode == SproutFiringMode.EVERY_ROUND) return false;

            if (effect != null)
            {
                effect.Activate(stage, this);
                Sound.SoundPlayer.Play(effect.TriggerCue, this);
            }
            // The sprout is marked spent even when no effect resolved, freezing its stage at the
            // value it had when triggered.
            _spentStage = stage;
            RefreshValueNumber();
            var growthVisual = GrowthVisual;
            if (growthVisual != null) growthVisual.PlaySpent(stage, _maxStage);
            return true;
        }

        // one-shot turn-start walk over every living, triggerable sprout.
        // Growth runs in planting order; a same-turn tie falls to the board position order.
        public static void ActAllAtRoundStart()
        {
            var due = new List<EncounterControllerSprout>();
            foreach (var encounter in GlobalEncounterList)
            {
                if (!(encounter is EncounterControllerSprout sprout)) continue;
                // The filter is applied once here and again inside ActAtRoundStart, since an
                // earlier sprout's effect may change a later one during the walk.
                if (sprout.Spent || !sprout.IsTriggerable()) continue;
                due.Add(sprout);
            }
            // List.Sort is not stable, so sprouts that compare equal (for example, when either
            // lacks a tile) have no guaranteed relative order.
            due.Sort(CompareActingOrder);
            foreach (var sprout in due)
                sprout.ActAtRoundStart();
        }

        // planting turn, then the tile row, the tile column and the room index within the tile.
        private static int CompareActingOrder(EncounterControllerSprout a, EncounterControllerSprout b)
        {
            int byTurn = a._plantedTurn.CompareTo(b._plantedTurn);
            if (byTurn != 0) return byTurn;

            var tileA = a._parentDungeonTileRoom == null ? null : a._parentDungeonTileRoom.DungeonTileController;
            var tileB = b._parentDungeonTileRoom == null ? null : b._parentDungeonTileRoom.DungeonTileController;
            // Without both tiles, position cannot break the tie, and the pair is treated as equal.
            if (tileA == null || tileB == null) return 0;

            int byRow = tileA.Position.y.CompareTo(tileB.Position.y);
            if (byRow != 0) return byRow;

            int byColumn = tileA.Position.x.CompareTo(tileB.Position.x);
            if (byColumn != 0) return byColumn;

            return RoomIndex(a).CompareTo(RoomIndex(b));
        }

        private static int RoomIndex(EncounterControllerSprout sprout)
        {
            var room = sprout._parentDungeonTileRoom;
            var rooms = room == null || room.DungeonTileController == null ? null : room.DungeonTileController.GetRoomArray();
            // No room or tile gives index 0. A room not found in its tile's array gives -1 from
            // Array.IndexOf and so sorts first.
            return rooms == null ? 0 : Array.IndexOf(rooms, room);
        }

        private void ActAtRoundStart()
        {
            if (Spent || !IsTriggerable()) return;
            SproutEffect effect = ResolveEffect();
            if (effect == null || effect.FiringMode != SproutFiringMode.EVERY_ROUND) return;

            int stage = CurrentStage;
            // Reaching the max stage withers the sprout instead of acting again. With max 3,
            // stages 1 and 2 act and stage 3 withers.
            if (stage >= _maxStage)
            {
                Wither(stage);
                return;
            }
            // Stage 0 is the planting turn itself, so nothing acts yet.
            if (stage < 1) return;

            var growthVisual = GrowthVisual;
            if (growthVisual != null) growthVisual.PlayActed(stage, _maxStage);
            Sound.SoundPlayer.Play(effect.TriggerCue, this);
            // The visual and sound play before the effect is activated.
            effect.Activate(stage, this);
        }

        // a sprout that ages out withers and terminates.
        private void Wither(int stage)
        {
            _spentStage = stage;
            RefreshValueNumber();
            var growthVisual = GrowthVisual;
            if (growthVisual != null) growthVisual.PlaySpent(stage, _maxStage);
            // Terminates with the exploring outcome even though withering happens at round start.
            Terminate(Enums.EncounterOutcome.WHILE_EXPLORING);
        }

        private SproutGrowthVisual GrowthVisual => _encounterGameEntity == null ? null : _encounterGameEntity.GetComponentInChildren<SproutGrowthVisual>(true);

        public SproutEffect ResolveEffect(bool logMissing = true)
        {
            var playerInstance = Managers.GlobalManager.GameContext == null ? null : Managers.GlobalManager.GameContext.PlayerInstance;
            // A default card id or a missing player resolves to no card, and hence no effect.
            var card = playerInstance == null || _cardId == default ? null : playerInstance.ResolveCard(_cardId);
            var effect = card == null ? null : card.GetComponent<SproutEffect>();
            // throttled per controller - the value number re-resolves every turn
            if (effect == null && logMissing && !_missingEffectLogged)
            {
                _missingEffectLogged = true;
                UnityEngine.Debug.LogError($"ENCOUNTER CONTROLLER SPROUT : no SproutEffect on card {_cardId} for {gameObject.name}");
            }
            return effect;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Unsubscribed in OnDisable, so only enabled sprouts redraw on turn start.
            GameEventDispatcher.OnTurnStart += OnTurnStart;
        }

        protected override void OnDisable()
        {
            GameEventDispatcher.OnTurnStart -= OnTurnStart;
            base.OnDisable();
        }

        private void OnTurnStart(TurnStartEvent eventData)
        {
            RefreshVisual(true);
        }

        // the growth state follows the derived stage, the ValueNumber the effect's
        // preview value (SproutEffect.TryGetPreviewValue). Spent sprouts freeze.
        public void RefreshVisual(bool animate)
        {
            var growthVisual = GrowthVisual;
            if (growthVisual != null)
            {
                // The animate flag is passed only from turn-start redraws; planting, restoring and
                // RefreshAllVisuals redraw without animation.
                growthVisual.SetStage(CurrentStage, _maxStage, animate, Spent);
            }
            RefreshValueNumber();
        }

        private void RefreshValueNumber()
        {
            var valueNumber = _encounterGameEntity == null ? null : _encounterGameEntity.GetComponentInChildren<SproutValueNumber>(true);
            if (valueNumber == null) return;

            // Spent sprouts always hide the number. The lookup here does not log, because it
            // repeats on every redraw.
            SproutEffect effect = Spent ? null : ResolveEffect(false);
            if (effect != null && effect.TryGetPreviewValue(CurrentStage, out int value))
            {
                valueNumber.Show(value);
            }
            else
            {
                valueNumber.Hide();
            }
        }

        // redraws every living sprout
        public static void RefreshAllVisuals()
        {
            foreach (var encounter in GlobalEncounterList)
            {
                if (encounter is EncounterControllerSprout sprout)
                    sprout.RefreshVisual(false);
            }
        }

        public void AppendLiveLines(List<string> lines)
        {
            var localization = Managers.GlobalManager.LocalizationManager;
            if (localization == null) return;
            if (Spent)
            {
                lines.Add(localization.GetLocalizedStringOrDefault(SpentTextKey));
                return;
            }

            int stage = CurrentStage;
            SproutEffect effect = ResolveEffect();
            // ticking effect, or no effect at all (the page still shows the stage)
            if (effect != null && effect.FiringMode == SproutFiringMode.EVERY_ROUND)
            {
                // Example: max 4 at stage 1 leaves 3, giving "withers in" with {turns} set to 3.
                // At stage 3 it leaves 1, giving the next-turn text. Max(1) keeps the count from
                // reaching 0.
                int roundsLeft = UnityEngine.Mathf.Max(1, _maxStage - stage);
                lines.Add(roundsLeft == 1 ? localization.GetLocalizedStringOrDefault(WithersNextTurnTextKey)
                    : localization.GetLocalizedStringOrDefault(WithersInTextKey).Replace("{turns}", roundsLeft.ToString()));
                // The next stage's effect is described only when that stage still acts. With max
                // 4, stage 2 describes stage 3, but stage 3 adds nothing because the next stage
                // withers.
                if (stage + 1 < _maxStage)
                    lines.Add(effect.Describe(stage + 1));
            }
            else
            {
                lines.Add(localization.GetLocalizedStringOrDefault(StageTextKey).Replace("{current}", stage.ToString()).Replace("{max}", _maxStage.ToString()));
                if (effect != null)
                    lines.Add(effect.Describe(stage));
            }
        }

        protected override void CaptureExtra(EncounterSnapshot snapshot)
        {
            snapshot.HasSprout = true;
            snapshot.SproutCardId = _cardId;
            snapshot.SproutPlantedTurn = _plantedTurn;
            snapshot.SproutMaxStage = _maxStage;
            snapshot.SproutSpentStage = _spentStage;
        }

        protected override void ApplyExtra(EncounterSnapshot snapshot)
        {
            // Snapshots without sprout data leave the planted state untouched.
            if (!snapshot.HasSprout) return;
            _cardId = snapshot.SproutCardId;
            _plantedTurn = snapshot.SproutPlantedTurn;
            // Same floor of 1 as Plant, so a restored zero or negative max stage still yields a
            // valid range.
            _maxStage = UnityEngine.Mathf.Max(1, snapshot.SproutMaxStage);
            _spentStage = snapshot.SproutSpentStage;
            RefreshVisual(false);
        }
    }
}
