/*
 * Routes game events two ways: each typed static event is raised through its Invoke method with a
 * payload struct, and for the types wired in the static constructor a forwarder also calls Notify,
 * which runs the payload-free callbacks registered for that GameEventType through Subscribe. Code
 * that needs the payload attaches to the events with +=. Code that only needs to know that
 * something happened, such as OnGameEventAction, uses Subscribe and Unsubscribe. All state is
 * static, so one set of events and callbacks is shared by the whole program.
 */
using System;
using System.Collections.Generic;

namespace Events
{
    public class GameEventDispatcher
    {
        /// <summary>
        /// Plain callbacks per event type, stored as one combined multicast delegate per key. An
        /// entry can hold null after its last callback is removed, because Unsubscribe writes the
        /// result back under the key instead of deleting it.
        /// </summary>
        private static readonly Dictionary<GameEventType, Action> _listeners = new();

        #region Events
        /// <summary>
        /// Typed events carrying payload structs. Outside code can only add or remove handlers, so
        /// raising them goes through the Invoke methods below. Handlers run in the order they were
        /// added, and an exception thrown by one stops the handlers after it.
        /// </summary>
        public static event Action<GameStartEvent> OnGameStart;
        public static event Action<DungeonNextLevelStartEvent> OnDungeonNextLevelStart;
        public static event Action<GameEndEvent> OnGameEnd;
        public static event Action<PlayedCardEvent> OnPlayedCard;
        public static event Action<EncounterEndEvent> OnEncounterEnd;
        public static event Action<EncounterTriggeredEvent> OnEncounterTriggered;
        public static event Action<PlayerDefeatEvent> OnPlayerDefeat;
        public static event Action<DungeonExplorationEndEvent> OnDungeonExplorationEnd;
        public static event Action<DungeonTilePlacedEvent> OnDungeonTilePlaced;
        public static event Action<DungeonTileRotationEvent> OnDungeonTileRotation;
        public static event Action<DungeonTileMovedEvent> OnDungeonTileMoved;
        public static event Action<DungeonBuildEndEvent> OnDungeonBuildEnd;
        public static event Action<BeforePlayerDealDamageEvent> OnBeforePlayerDealDamage;
        public static event Action<BeforePlayerTakeDamageEvent> OnBeforePlayerTakeDamage;
        public static event Action<DamageDealtEvent> OnDamageDealt;
        public static event Action<TileInteractionEndEvent> OnTileInteractionEnd;
        public static event Action<ActionPointChangeEvent> OnActionPointsChange;
        public static event Action<PlayerCardHandReset> OnPlayerHandReset;
        public static event Action<TurnStartEvent> OnTurnStart;
        public static event Action<GuildLevelUpEvent> OnGuildLevelUp;
        public static event Action<LocalizationLoadedEvent> OnLocalizationLoaded;
        public static event Action<GameObjectiveEvent> OnObjectiveAchieved;
        public static event Action<GameObjectiveEvent> OnObjectiveFailed;
        public static event Action<RunSuccessSecuredEvent> OnRunSuccessSecured;
        public static event Action<LastFloorReachedEvent> OnLastFloorReached;
        public static event Action<PlayerBuffUpdatedEvent> OnPlayerBuffUpdated;
        public static event Action<DungeonShiftEvent> OnDungeonShifted;
        public static event Action<MaxApChangedEvent> OnMaxApChanged;
        public static event Action<DungeonTilePlacedMovementEndEvent> OnDungeonTilePlacedMovementEnd;
        public static event Action<PlayerLevelUpEvent> OnPlayerLevelUp;
        public static event Action<XpGainedEvent> OnXpGained;
        public static event Action<QuestCompletedEvent> OnQuestCompleted;
        public static event Action<QuestResetEvent> OnQuestReset;
        public static event Action<LanguageChangedEvent> OnLanguageChanged;
        public static event Action<RunLootBankedEvent> OnRunLootBanked;
        public static event Action<DungeonBoardMovedEvent> OnDungeonBoardMoved;
        public static event Action<UiPanelOpenedEvent> OnUiPanelOpened;
        public static event Action<GamePhaseChangedEvent> OnGamePhaseChanged;
        public static event Action<CombatPanelOpenedEvent> OnCombatPanelOpened;
        public static event Action<EngagementCardLogChangedEvent> OnEngagementCardLogChanged;
        public static event Action<EngagementCostDiscountChangedEvent> OnEngagementCostDiscountChanged;
        public static event Action<TrapJammedEvent> OnTrapJammed;
        public static event Action<TurnSkipRequestedEvent> OnTurnSkipRequested;
        #endregion

        /// <summary>
        /// Attaches a forwarder to most typed events, so that raising one also calls Notify for the
        /// matching GameEventType; the payload is dropped. A static constructor runs before any
        /// other code can touch the events, so each forwarder comes ahead of every later handler.
        /// As a result, Subscribe callbacks run before typed handlers, and an exception from a
        /// Subscribe callback keeps that event's typed handlers from running. Events left out here,
        /// such as OnRunSuccessSecured, OnLastFloorReached, OnQuestReset, OnLanguageChanged or
        /// OnTrapJammed, reach only their typed handlers.
        /// </summary>
        static GameEventDispatcher()
        {
            #region Subscribe listeners
            // Example: InvokeOnGameStart(new GameStartEvent(mode)) runs this lambda first, which
            // calls Notify(GameEventType.GameStart), and only then any typed OnGameStart handlers.
            OnGameStart += _ => Notify(GameEventType.GameStart);
            OnDungeonNextLevelStart += _ => Notify(GameEventType.DungeonNextLevelStart);
            OnGameEnd += _ => Notify(GameEventType.GameEnd);
            OnPlayedCard += _ => Notify(GameEventType.PlayedCard);
            OnEncounterEnd += _ => Notify(GameEventType.EncounterEnd);
            OnEncounterTriggered += _ => Notify(GameEventType.EncounterTriggered);
            OnPlayerDefeat += _ => Notify(GameEventType.PlayerDefeat);
            OnDungeonExplorationEnd += _ => Notify(GameEventType.DungeonExplorationEnd);
            OnDungeonTilePlaced += _ => Notify(GameEventType.DungeonTilePlaced);
            OnDungeonTileRotation += _ => Notify(GameEventType.DungeonTileRotation);
            OnDungeonTileMoved += _ => Notify(GameEventType.DungeonTileMoved);
            OnDungeonBuildEnd += _ => Notify(GameEventType.DungeonBuildEnd);
            OnBeforePlayerDealDamage += _ => Notify(GameEventType.BeforePlayerDealDamage);
            OnBeforePlayerTakeDamage += _ => Notify(GameEventType.BeforePlayerTakeDamage);
            OnDamageDealt += _ => Notify(GameEventType.DamageDealt);
            OnTileInteractionEnd += _ => Notify(GameEventType.TileInteractionEnd);
            OnActionPointsChange += _ => Notify(GameEventType.ActionPointsChange);
            OnPlayerHandReset += _ => Notify(GameEventType.PlayerHandReset);
            OnTurnStart += _ => Notify(GameEventType.TurnStart);
            OnGuildLevelUp += _ => Notify(GameEventType.GuildLevelUp);
            OnLocalizationLoaded += _ => Notify(GameEventType.LocalizationLoaded);
            OnObjectiveAchieved += _ => Notify(GameEventType.ObjectiveAchieved);
            OnObjectiveFailed += _ => Notify(GameEventType.ObjectiveFailed);
            OnPlayerBuffUpdated += _ => Notify(GameEventType.PlayerBuffUpdated);
            OnDungeonShifted += _ => Notify(GameEventType.DungeonShifted);
            OnMaxApChanged += _ => Notify(GameEventType.MaxApChanged);
            OnDungeonTilePlacedMovementEnd += _ => Notify(GameEventType.DungeonTilePlacedMovementEnd);
            OnPlayerLevelUp += _ => Notify(GameEventType.PlayerLevelUp);
            OnXpGained += _ => Notify(GameEventType.XpGained);
            OnQuestCompleted += _ => Notify(GameEventType.QuestCompleted);
            OnRunLootBanked += _ => Notify(GameEventType.RunLootBanked);
            OnDungeonBoardMoved += _ => Notify(GameEventType.DungeonBoardMoved);
            OnUiPanelOpened += _ => Notify(GameEventType.UiPanelOpened);
            OnGamePhaseChanged += _ => Notify(GameEventType.GamePhaseChanged);
            OnCombatPanelOpened += _ => Notify(GameEventType.CombatPanelOpened);
            #endregion
        }

        /// <summary>
        /// Runs every plain callback registered for the type, in the order they were subscribed. A
        /// type nobody has subscribed to, or one whose callbacks were all removed, does nothing.
        /// </summary>
        private static void Notify(GameEventType type)
        {
            // The null test covers keys left behind by Unsubscribe: removing the only callback
            // stores null under the key rather than removing the key.
            if (_listeners.TryGetValue(type, out var listeners) && listeners != null)
            {
                listeners();
            }
        }

        /// <summary>
        /// Adds a plain callback for the type. Registering the same callback twice adds it twice,
        /// so it runs twice per event until it has been unsubscribed twice.
        /// </summary>
        public static void Subscribe(GameEventType type, Action callback)
        {
            // The return value is not needed. A missing key leaves listeners null, and combining
            // null with the callback yields just the callback, so the first subscription needs no
            // special case.
            _listeners.TryGetValue(type, out var listeners);
            _listeners[type] = listeners + callback;
        }

        /// <summary>
        /// Removes one registration of the callback, the most recently added one if there are
        /// several. Delegates compare by target and method, so a fresh delegate built from the same
        /// instance method, as OnGameEventAction passes, matches the stored one.
        /// </summary>
        public static void Unsubscribe(GameEventType type, Action callback)
        {
            // Types that were never subscribed are left alone, so no key is created here.
            if (_listeners.TryGetValue(type, out var listeners))
            {
                // Removing a callback that is not present leaves the stored delegate unchanged.
                // Removing the last one stores null, which Notify skips.
                _listeners[type] = listeners - callback;
            }
        }

        #region Invoke methods
        /// <summary>
        /// Each Invoke method raises one typed event with the caller's payload, and it is the only
        /// way for code outside this class to raise that event.
        /// </summary>
        public static void InvokeOnGameStart(GameStartEvent eventData)
        {
            // The static constructor's forwarders can never be removed from outside, so forwarded
            // events always have at least one handler. The null check therefore matters only for
            // events without a forwarder, which do nothing when no handler is attached.
            OnGameStart?.Invoke(eventData);
        }

        public static void InvokeOnDungeonNextLevelStart(DungeonNextLevelStartEvent eventData)
        {
            OnDungeonNextLevelStart?.Invoke(eventData);
        }

        public static void InvokeOnGameEnd(GameEndEvent eventData)
        {
            OnGameEnd?.Invoke(eventData);
        }

        public static void InvokeOnRunLootBanked(RunLootBankedEvent eventData)
        {
            OnRunLootBanked?.Invoke(eventData);
        }

        public static void InvokeOnPlayedCard(PlayedCardEvent eventData)
        {
            OnPlayedCard?.Invoke(eventData);
        }
        public static void InvokeOnEncounterEnd(EncounterEndEvent eventData)
        {
            OnEncounterEnd?.Invoke(eventData);
        }

        public static void InvokeOnEncounterTriggered(EncounterTriggeredEvent eventData)
        {
            OnEncounterTriggered?.Invoke(eventData);
        }

        public static void InvokeOnPlayerDefeat(PlayerDefeatEvent eventData)
        {
            OnPlayerDefeat?.Invoke(eventData);
        }

        public static void InvokeOnDungeonExplorationEnd(DungeonExplorationEndEvent eventData)
        {
            OnDungeonExplorationEnd?.Invoke(eventData);
        }

        public static void InvokeOnDungeonTilePlaced(DungeonTilePlacedEvent eventData)
        {
            OnDungeonTilePlaced?.Invoke(eventData);
        }

        public static void InvokeDungeonTileRotationEvent(DungeonTileRotationEvent eventData)
        {
            OnDungeonTileRotation?.Invoke(eventData);
        }

        public static void InvokeOnDungeonTileMovedEvent(DungeonTileMovedEvent eventData)
        {
            OnDungeonTileMoved?.Invoke(eventData);
        }

        public static void InvokeOnDungeonBuildEnd(DungeonBuildEndEvent eventData)
        {
            OnDungeonBuildEnd?.Invoke(eventData);
        }

        public static void InvokeOnBeforePlayerDealDamageEvent(BeforePlayerDealDamageEvent eventData)
        {
            OnBeforePlayerDealDamage?.Invoke(eventData);
        }

        public static void InvokeOnBeforePlayerTakeDamageEvent(BeforePlayerTakeDamageEvent eventData)
        {
            OnBeforePlayerTakeDamage?.Invoke(eventData);
        }

        public static void InvokeOnDamageDealt(DamageDealtEvent eventData)
        {
            OnDamageDealt?.Invoke(eventData);
        }

        public static void InvokeOnTileInteractionEnd(TileInteractionEndEvent eventData)
        {
            OnTileInteractionEnd?.Invoke(eventData);
        }

        public static void InvokeOnActionPointsChange(ActionPointChangeEvent eventData)
        {
            OnActionPointsChange?.Invoke(eventData);
        }

        public static void InvokeOnPlayerHandReset(PlayerCardHandReset eventData)
        {
            OnPlayerHandReset?.Invoke(eventData);
        }

        public static void InvokeOnTurnStart(TurnStartEvent eventData)
        {
            OnTurnStart?.Invoke(eventData);
        }

        public static void InvokeOnGuildLevelUp(GuildLevelUpEvent eventData)
        {
            OnGuildLevelUp?.Invoke(eventData);
        }

        public static void InvokeOnLocalizationLoaded(LocalizationLoadedEvent eventData)
        {
            OnLocalizationLoaded?.Invoke(eventData);
        }

        /// <summary>
        /// OnObjectiveAchieved and OnObjectiveFailed share the GameObjectiveEvent payload, so only
        /// the event raised and its GameEventType key tell success from failure.
        /// </summary>
        public static void InvokeOnObjectiveAchieved(GameObjectiveEvent eventData)
        {
            OnObjectiveAchieved?.Invoke(eventData);
        }

        public static void InvokeOnObjectiveFailed(GameObjectiveEvent eventData)
        {
            OnObjectiveFailed?.Invoke(eventData);
        }

        /// <summary>
        /// Not forwarded by the static constructor, so Subscribe callbacks never see this event;
        /// only typed OnRunSuccessSecured handlers run.
        /// </summary>
        public static void InvokeOnRunSuccessSecured(RunSuccessSecuredEvent eventData)
        {
            OnRunSuccessSecured?.Invoke(eventData);
        }

        public static void InvokeOnLastFloorReached(LastFloorReachedEvent eventData)
        {
            OnLastFloorReached?.Invoke(eventData);
        }


        public static void InvokeOnPlayerBuffUpdated(PlayerBuffUpdatedEvent eventData)
        {
            OnPlayerBuffUpdated?.Invoke(eventData);
        }

        public static void InvokeOnDungeonShifted(DungeonShiftEvent eventData)
        {
            OnDungeonShifted?.Invoke(eventData);
        }

        public static void InvokeOnMaxApChanged(MaxApChangedEvent eventData)
        {
            OnMaxApChanged?.Invoke(eventData);
        }

        public static void InvokeOnDungeonTilePlacedMovementEnd(DungeonTilePlacedMovementEndEvent eventData)
        {
            OnDungeonTilePlacedMovementEnd?.Invoke(eventData);
        }

        public static void InvokeOnPlayerLevelUp(PlayerLevelUpEvent eventData)
        {
            OnPlayerLevelUp?.Invoke(eventData);
        }

        public static void InvokeOnXpGained(XpGainedEvent eventData)
        {
            OnXpGained?.Invoke(eventData);
        }

        public static void InvokeOnQuestCompleted(QuestCompletedEvent eventData)
        {
            OnQuestCompleted?.Invoke(eventData);
        }

        /// <summary>
        /// Like the language, engagement, trap and turn skip events below, this one has no
        /// forwarder and reaches typed handlers only.
        /// </summary>
        public static void InvokeOnQuestReset(QuestResetEvent eventData)
        {
            OnQuestReset?.Invoke(eventData);
        }

        public static void InvokeOnLanguageChanged(LanguageChangedEvent eventData)
        {
            OnLanguageChanged?.Invoke(eventData);
        }

        public static void InvokeOnDungeonBoardMoved(DungeonBoardMovedEvent eventData)
        {
            OnDungeonBoardMoved?.Invoke(eventData);
        }

        public static void InvokeOnUiPanelOpened(UiPanelOpenedEvent eventData)
        {
            OnUiPanelOpened?.Invoke(eventData);
        }

        public static void InvokeOnGamePhaseChanged(GamePhaseChangedEvent eventData)
        {
            OnGamePhaseChanged?.Invoke(eventData);
        }

        public static void InvokeOnCombatPanelOpened(CombatPanelOpenedEvent eventData)
        {
            OnCombatPanelOpened?.Invoke(eventData);
        }

        public static void InvokeOnEngagementCardLogChanged(EngagementCardLogChangedEvent eventData)
        {
            OnEngagementCardLogChanged?.Invoke(eventData);
        }

        public static void InvokeOnEngagementCostDiscountChanged(EngagementCostDiscountChangedEvent eventData)
        {
            OnEngagementCostDiscountChanged?.Invoke(eventData);
        }

        public static void InvokeOnTrapJammed(TrapJammedEvent eventData)
        {
            OnTrapJammed?.Invoke(eventData);
        }

        public static void InvokeOnTurnSkipRequested(TurnSkipRequestedEvent eventData)
        {
            OnTurnSkipRequested?.Invoke(eventData);
        }
        #endregion
    }
}
