using System.Threading.Tasks;
using DG.Tweening;
using Encounters;
using Enums;
using Events;
using GameEntities;
using Managers;
using UI;
using UnityEngine;
using UnityEngine.Serialization;
using Cards;

namespace Combat
{
    public class CombatController : MonoBehaviour
    {
        [SerializeField] private CombatPanelController _combatPanelController;

        /// <summary>
        /// Game phase saved on setup and restored when the panel closes.
        /// </summary>
        private GamePhaseEnum _previouseGamePhase;
        private EncounterControllerCombat _currentEncounterController;
        private CombatOutcomeEnum _lastCombatOutcome = CombatOutcomeEnum.NONE;
        /// <summary>
        /// The cards that engaged the current encounter, one entry per card. Cleared when an
        /// encounter is set up and when the fight closes.
        /// </summary>
        private readonly EngagementCardLog _engagementCardLog = new EngagementCardLog();
        /// <summary>
        /// Rebates on what the engagement's next card with a given tag costs. Cleared when an
        /// encounter is set up and when the fight closes.
        /// </summary>
        private readonly EngagementCostDiscounts _costDiscounts = new EngagementCostDiscounts();

        /// <summary>
        /// True while an encounter is engaged - from <see cref="SetupCombatEncounter"/> until the
        /// panel has closed or the run is torn down.
        /// </summary>
        public bool CombatIsOngoing => _currentEncounterController != null;

        public EncounterControllerCombat EncounterControllerCombat => _currentEncounterController;

        /// <summary>
        /// How many cards have engaged over the current encounter.
        /// Zero when no encounter is engaged.
        /// </summary>
        public int EngagementCardCount()
        {
            // Guarded so a stale log is never read outside an encounter, even though it is also
            // cleared on close.
            return CombatIsOngoing ? _engagementCardLog.Count : 0;
        }

        /// <summary>
        /// How many cards carrying <paramref name="tag"/> have engaged over the current encounter.
        /// Zero when no encounter is engaged.
        /// </summary>
        public int EngagementCardCount(CardTagEnum tag)
        {
            return CombatIsOngoing ? _engagementCardLog.CountWithTag(tag) : 0;
        }

        /// <summary>
        /// Records a card that is engaging now. No-op when no encounter is engaged.
        /// </summary>
        public void RecordEngagementCard(Card card)
        {
            if (!CombatIsOngoing || card == null)
            {
                return;
            }

            _engagementCardLog.Record(card.CardId, card.CardTag);
            AnnounceEngagementCardLog();
        }

        /// <summary>
        /// Rebates the next card carrying <paramref name="tag"/> by <paramref name="amount"/>
        /// while this engagement lasts. No-op when no encounter is engaged, the amount is not
        /// positive or the tag is NONE.
        /// </summary>
        public void AddCostDiscount(CardTagEnum tag, int amount)
        {
            if (!CombatIsOngoing || amount <= 0 || tag == CardTagEnum.NONE)
            {
                return;
            }

            _costDiscounts.Add(tag, amount);
            AnnounceCostDiscounts();
        }

        /// <summary>
        /// How much less <paramref name="card"/> costs this engagement. Zero when no encounter is
        /// engaged or the card receives no engagement discounts. Read-only: reading does not
        /// consume the discount.
        /// </summary>
        public int GetCostDiscount(Card card)
        {
            if (!CombatIsOngoing || card == null || !card.ReceivesEngagementDiscounts)
            {
                return 0;
            }

            return _costDiscounts.GetDiscountFor(card.CardTag);
        }

        /// <summary>
        /// Consumes the discounts matching <paramref name="card"/>. No-op when no encounter is
        /// engaged or there's no match.
        /// </summary>
        public void ConsumeCostDiscounts(Card card)
        {
            if (!CombatIsOngoing || card == null || !card.ReceivesEngagementDiscounts)
            {
                return;
            }

            if (_costDiscounts.ConsumeFor(card.CardTag))
            {
                AnnounceCostDiscounts();
            }
        }

        /// <summary>
        /// Empties both bookkeeping lists - a fight's card log and its cost rebates - and
        /// announces the change.
        /// </summary>
        private void ResetEngagementRecords()
        {
            _engagementCardLog.Clear();
            _costDiscounts.Clear();
            AnnounceEngagementCardLog();
            AnnounceCostDiscounts();
        }

        // Subscribers are told whenever either collection changes.
        private void AnnounceEngagementCardLog()
        {
            GameEventDispatcher.InvokeOnEngagementCardLogChanged(
                new EngagementCardLogChangedEvent(_currentEncounterController));
        }

        private void AnnounceCostDiscounts()
        {
            GameEventDispatcher.InvokeOnEngagementCostDiscountChanged(
                new EngagementCostDiscountChangedEvent(_currentEncounterController));
        }


        private void Start()
        {
            // Created up front so FixedUpdate's TrySetResult always has a source, even before any
            // close request.
            _taskCompletionSource = new TaskCompletionSource<bool>();
        }

        public void SetupCombatEncounter(EncounterControllerCombat encounterControllerCombat)
        {
            // Set before ResetEngagementRecords so the change events carry the new encounter.
            _currentEncounterController = encounterControllerCombat;
            // A new encounter begins with nothing engaged.
            ResetEngagementRecords();
            _combatPanelController.SetEncounterController(encounterControllerCombat);
            _combatPanelController.EnablePanel();

            //Save and update state phase
            _previouseGamePhase = GlobalManager.GameContext.GamePhaseEnum;
            GlobalManager.GameContext.SetGamePhase(GamePhaseEnum.COMBAT_TURN);
            GlobalManager.DungeonBoardMovement.CenterOnEncounter(encounterControllerCombat);
            GlobalManager.DungeonBoardMovement.DisableMovement();
        }

        public async void UICloseCombatPanel()
        {
            // Clearing the outcome first means a player-closed panel never terminates the
            // encounter in FixedUpdate.
            ResetCombatOutcome();
            await CloseCombatPanel();
        }
        
        public void ResetCombatOutcome()
        {
            _lastCombatOutcome = CombatOutcomeEnum.NONE;
        }

        private bool _closingCombat = false;
        /// <summary>
        /// Requests the panel to close and returns a task that completes once
        /// <see cref="FixedUpdate"/> has torn it down. Returns a completed task when the panel
        /// is not enabled or is already closing.
        /// </summary>
        public Task CloseCombatPanel()
        {
            // A second request while closing returns a completed task, not the pending one, so
            // only the first caller waits for the teardown.
            if (!_combatPanelController.IsEnabled() || _closingCombat)
            {
                return Task.CompletedTask;
            }

            _closingCombat = true;
            // A fresh source per close, so an earlier completed task cannot satisfy this wait.
            _taskCompletionSource = new TaskCompletionSource<bool>();
            return _taskCompletionSource.Task;
        }

        /// <summary>
        /// Tears the panel down at once, without waiting for interaction to be allowed, when
        /// the run is torn down.
        /// </summary>
        public void OnRunTornDown()
        {
            if (!_combatPanelController.IsEnabled())
            {
                return;
            }

            // Cancels any pending close so FixedUpdate does not run the normal teardown on a
            // cleared encounter.
            _closingCombat = false;
            _combatPanelController.DisablePanel();
            GlobalManager.DungeonBoardMovement.SetBoundariesEnabled(true);
            GlobalManager.DungeonBoardMovement.EnableMovement();
            ResetCombatOutcome();
            _currentEncounterController = null;
            ResetEngagementRecords();
            // Replaced rather than completed, so anyone awaiting a close before the teardown is
            // left waiting.
            _taskCompletionSource = new TaskCompletionSource<bool>();
        }
        
        public async void InflictDamage(EncounterControllerCombat combatController, Damage damage)
        {
            // Card damage without an attacker is credited to the player so attacker traits in
            // InflictsDamage still run.
            if (damage.Source == DamageEventSourceEnum.CARDS && damage.Attacker == null)
            {
                damage.Attacker = GlobalManager.GameContext.PlayerInstance.GameObject;
            }

            // Every source except SPROUT is reported to handlers as COMBAT.
            DamageEventSourceEnum boundCombatSource =
                damage.Source == DamageEventSourceEnum.SPROUT
                    ? DamageEventSourceEnum.SPROUT
                    : DamageEventSourceEnum.COMBAT;

            GameEventDispatcher.InvokeOnBeforePlayerDealDamageEvent(new BeforePlayerDealDamageEvent(damage, boundCombatSource));

            // Passes false for the second parameter; its meaning lies in the encounter controller.
            CombatOutcomeEnum combatOutcomeEnum = combatController.InflictDamage(damage, false);
            bool inCombat = _currentEncounterController != null && combatController == _currentEncounterController;

            if (inCombat)
            {
                // Kept only for the engaged encounter, so FixedUpdate terminates it when the panel
                // closes.
                _lastCombatOutcome = combatOutcomeEnum;
            }

            if (combatOutcomeEnum.HasFlag(CombatOutcomeEnum.DEFENDER_DEAD))
            {
                if (inCombat)
                {
                    // Awaited so the panel has closed before the encounter terminates.
                    await CloseCombatPanel();
                }
                // Runs whether or not this is the engaged encounter.
                combatController.Terminate(EncounterOutcome.DEFEATED);
            }
        }

        public async void ExecuteCombat()
        {
            // Ignored while closing or with nothing engaged, so a double click cannot start a
            // second exchange.
            if (_closingCombat || _currentEncounterController == null)
            {
                return;
            }
            
            _lastCombatOutcome = CombatLogic.EngageCombat(_currentEncounterController.GameEntityCreature);
            await CloseCombatPanel();
        }
        
        private TaskCompletionSource<bool> _taskCompletionSource;
        
        // CloseCombatPanel only requests closing; the panel is torn down here once the
        // game's event manager allows interaction again.
        void FixedUpdate()
        {
            // Waits every fixed step until interaction is allowed, so the panel stays up while
            // queued deaths are still locking input.
            if (!_closingCombat || !GlobalManager.GameEventManager.InteractionIsAllowed())
            {
                return;
            }

            // Cleared first so a CloseCombatPanel from inside the teardown starts a new request
            // instead of being dropped.
            _closingCombat = false;

            _combatPanelController.DisablePanel();
            GlobalManager.DungeonBoardMovement.RestorePosition();
            GlobalManager.DungeonBoardMovement.EnableMovement();

            // Restore the phase saved when the encounter was set up.
            GlobalManager.GameContext.SetGamePhase(_previouseGamePhase);

            if (_lastCombatOutcome.HasFlag(CombatOutcomeEnum.DEFENDER_DEAD))
            {
                // The outcome is reset just below, so this termination runs once per close.
                _currentEncounterController.Terminate(EncounterOutcome.DEFEATED);
            }

            ResetCombatOutcome();
            _currentEncounterController = null;
            ResetEngagementRecords();
            
            // TrySetResult, since this source may already have been completed.
            _taskCompletionSource.TrySetResult(true);
        }

    }
}
