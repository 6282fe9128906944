/*
 * Turn-start state. On a normal entry it saves a run snapshot, increments the turn number, turns a
 * dungeon card, and raises the turn-start event with the exploration counts gathered since the
 * last turn. It then resets those counts and lets persistent encounters act. After that it waits:
 * a played dungeon tile card requests _nextState, and a skip request goes to _turnSkippedState.
 * OnDungeonExplorationEnd accumulates room and tile counts in the game context for the next turn
 * start. After PrepareMidTurnResume, entry only re-subscribes the card and skip handlers.
 */
using Encounters;
using Enums;
using Events;
using Helpers;
using Managers;
using UnityEngine;

namespace Game.States
{
    public class GameStateDungeonCardTurn : GameState
    {
        [Tooltip("The state a skipped turn goes to instead of tile placement: the objectives check the exploration state leads to. Wired by the Meditation content builder.")]
        [SerializeField] private GameState _turnSkippedState;
        private bool _loggedUnwiredSkip;

        //A run restored mid-turn enters without repeating the turn-start steps - see PrepareMidTurnResume.
        private bool _resumingMidTurn;

        private void Start()
        {
            // These subscriptions last for the object's lifetime, unlike the per-visit handlers
            // added in OnEnterLogic and removed in OnExitLogic.
            GameEventDispatcher.OnDungeonExplorationEnd += OnDungeonExplorationEnd;
            GameEventDispatcher.OnGameStart += OnGameStart;
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnDungeonExplorationEnd -= OnDungeonExplorationEnd;
            GameEventDispatcher.OnGameStart -= OnGameStart;
        }

        public void PrepareMidTurnResume() => _resumingMidTurn = true;

        public override void OnEnterLogic()
        {
            if (_resumingMidTurn)
            {
                // The flag is consumed so the next entry runs the full turn start.
                _resumingMidTurn = false;
                GameEventDispatcher.OnPlayedCard += OnPlayedCard;
                GameEventDispatcher.OnTurnSkipRequested += OnTurnSkipRequested;
                return;
            }

            // Captured before the turn number is incremented, so the snapshot holds the previous
            // turn number and the exploration counts still pending.
            CaptureRunSnapshot();

            GlobalManager.GameContext.IncrementTurnNumber();
            GameEventDispatcher.OnPlayedCard += OnPlayedCard;
            GameEventDispatcher.OnTurnSkipRequested += OnTurnSkipRequested;
            GlobalManager.DungeonDeckManager.TurnOneCard();
            // The event carries counts gathered since the last turn start; the tile count is reset
            // right after, so the event has to be raised first.
            GameEventDispatcher.InvokeOnTurnStart(new TurnStartEvent(GlobalManager.GameContext.GameTurnNumber,
                                                  GlobalManager.GameContext.NewTileExploredInThisTurn, GlobalManager.GameContext.NewRoomsExploredInThisTurn));
            GlobalManager.GameContext.ResetTilesExploredInThisTurn();

            // Only when a new room was explored does TurnOneCardIfMissing run and the room count
            // get reset; otherwise the room count is left as it is.
            if (GlobalManager.GameContext.NewRoomsExploredInThisTurn > 0)
            {
                GlobalManager.PlayerDeckManager.TurnOneCardIfMissing();
                GlobalManager.GameContext.ResetRoomsExploredInThisTurn();
            }

            //Persistent encounter states (Sprout) act once per new round, after the turn's draw.
            EncounterControllerSprout.ActAllAtRoundStart();
        }

        public override void OnExitLogic()
        {
            GameEventDispatcher.OnPlayedCard -= OnPlayedCard;
            GameEventDispatcher.OnTurnSkipRequested -= OnTurnSkipRequested;
        }

        /// <summary>
        /// Only a dungeon tile card ends the turn; any other card leaves the state active.
        /// </summary>
        private void OnPlayedCard(PlayedCardEvent eventData) { if (CardHelper.IsType(eventData.PlayedCardObject, EntityTypeEnum.DUNGEON_TILE_CARD)) RequestNextState(); }

        private void OnTurnSkipRequested(TurnSkipRequestedEvent eventData)
        {
            // Ignored when a transition is already requested, so a skip cannot replace a pending
            // tile-card transition.
            if (_requestedNextState != null) return;

            if (_turnSkippedState == null)
            {
                // The unwired-skip error is logged once per component instance.
                if (!_loggedUnwiredSkip)
                {
                    Debug.LogError("STATE DUNGEON CARD TURN : _turnSkippedState is not wired, the skip is ignored. Run Tools/Claude/Meditation/Apply Content.");
                    _loggedUnwiredSkip = true;
                }
                return;
            }

            RequestNextState(_turnSkippedState);
        }

        /// <summary>
        /// Resets turn and exploration bookkeeping at game start. It is subscribed for the object's
        /// lifetime, so it runs even when this state is not active.
        /// </summary>
        public void OnGameStart(GameStartEvent eventData)
        {
            GlobalManager.GameContext.ResetRoomsExploredInThisTurn();
            GlobalManager.GameContext.ResetExplorationActionPointGain();
            GlobalManager.GameContext.ResetTurnNumber();
        }

        //Saves the run at the start of every new turn so it can be resumed from there.
        private void CaptureRunSnapshot()
        {
            // Nothing is saved before the game is initialised, without a snapshot service or
            // content registry, or when the capture returns null.
            if (!GlobalManager.GameContext.GameIsInitialized) return;
            if (GlobalManager.RunSnapshotService == null || GlobalManager.RunContentRegistry == null) return;

            Save.RunSnapshot snapshot = Save.RunSnapshotCapture.Capture(false);
            if (snapshot == null) return;

            GlobalManager.RunSnapshotService.Save(snapshot);
        }

        public void OnDungeonExplorationEnd(DungeonExplorationEndEvent eventData)
        {
            // Adds this exploration's newly explored room and tile counts to the totals read at
            // the next turn start.
            GlobalManager.GameContext.AddTurnExploration(eventData.ExplorationObserver.NewExploredRoomList.Count,
                                                         eventData.ExplorationObserver.NewExploredTileControllerList.Count);
        }
    }
}
