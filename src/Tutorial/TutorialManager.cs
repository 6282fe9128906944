using System;
using System.Collections.Generic;
using Enums;
using Events;
using Game;
using Helpers;
using Managers;
using Player;
using Interaction;
using UI.Tutorial;
using UnityEngine;

namespace Tutorial
    {
    /// <summary>
    /// The arbiter of the tutorial.
    ///
    /// The manager only arbitrates and coordinates. It contains no tutorial content: every hint
    /// line, icon, point, image and button lives on a <see cref="TutorialStep"/> asset, and the
    /// conditions that end a tutorial live on the asset that asks them. So a new tutorial is a
    /// new asset - it never means another line here.
    ///
    /// ENTRY POINT : OnGameStart. Game.cs dispatches that event after a fresh run's setup has
    /// run to completion, so everything queried to decide eligibility - the dungeon template,
    /// the started shop, the generated level - exists by then.
    ///
    /// LIFECYCLE PER STEP : eligible - trigger conditions (or fire, when there are none) - one
    /// step at a time - completion conditions - terminate - mark complete.
    /// </summary>
    public class TutorialManager : MonoBehaviour
        {
        #region Presentation

        [Header( "Presentation" )]
        [Tooltip( "Default seconds the presentation takes to fade in when a step presents. 0 shows it instantly. A step may override this on itself." )]
        [SerializeField] private float _presentationFadeInSeconds = 0.25f;
        [Tooltip( "Default seconds the presentation takes to fade out when a step ends. 0 hides it instantly. A step may override this on itself. Skipped entirely when a run is torn down - see HidePresentation." )]
        [SerializeField] private float _presentationFadeOutSeconds = 0.2f;

        #endregion Presentation

        #region Common dialog

        [Tooltip( "The common tutorial dialog carrying the two skip controls. Shown beside the presentation of every step that asks for it, hidden when that step ends." )]
        [SerializeField] private TutorialDialogController _commonDialog;

        #endregion Common dialog

        #region Debug

        [Header( "Debug" )]
        [Tooltip( "Logs every eligibility decision, trigger and termination. The concurrency error is the only signal an authoring overlap gives, so this is how you find one." )]
        [SerializeField] private bool _debugLog;

        #endregion Debug

        #region State

        /// <summary>
        /// Every step instance being processed this run, registered by TutorialStepProcessor's
        /// Awake.
        /// </summary>
        private readonly List<TutorialStep> _registeredSteps = new();

        /// <summary>
        /// The steps currently holding a trigger subscription. Every subscription is released in
        /// the one place a step leaves this list - trigger, obsoletion, teardown - so a subject
        /// that outlives its run can never invoke a step that already ended.
        /// </summary>
        private readonly List<TutorialStep> _armedSteps = new();

        private static TutorialManager _instance;

        private TutorialStep _activeStep;

        /// <summary>
        /// Seconds remaining before the active step's presentation appears. Negative when no
        /// step is active or the presentation has already appeared - the console freezes at
        /// Time.timeScale 0, so this must run on unscaled time or it would stall forever.
        /// </summary>
        private float _presentationCountdown = -1f;

        /// <summary>
        /// False until the first OnGameStart. Steps register in their Awake, which runs before
        /// Game.cs's Start dispatches that event - so nothing is evaluated, and nothing is
        /// validated, until every step for the run exists.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// A step terminated, which may obsolete an armed step or finish a queued one. Evaluation
        /// defers to LateUpdate so every subscriber to the termination runs in a predictable
        /// order and none of it happens mid-invocation.
        /// </summary>
        private bool _reevaluationRequested;

        /// <summary>
        /// Set by ResetTutorials during a run - the re-arm must wait for the NEXT game start, or
        /// reset-during-a-run would re-show the step behind the very screen the player is on to
        /// undo it.
        /// </summary>
        private bool _suspendedUntilGameStart;

        private bool _missingCommonDialogReported;

        #endregion State

        #region Properties

        public static TutorialManager Instance => _instance;

        public TutorialStep ActiveStep => _activeStep;

        public bool HasActiveStep => _activeStep != null;

        #endregion Properties

        #region Lifecycle

        private void Awake()
            {
            if (_instance != null && _instance != this)
                {
                Debug.LogError( "TUTORIAL MANAGER : Multiple instances detected. Destroying duplicate.", this );
                return;
                }
            _instance = this;
            }

        private void OnEnable()
            {
            GameEventDispatcher.OnGameStart += OnGameStart;
            }

        private void OnDisable()
            {
            // The manager stops listening before the teardown, so a game start cannot arrive
            // mid-cleanup.
            GameEventDispatcher.OnGameStart -= OnGameStart;
            // OnDisable is also Destroy - this manager is a scene object, but a panel unload or
            // a scene exit must not leave a step half processed or its subscriptions dangling.
            OnRunTornDown();
            }

        /// <summary>
        /// Called by TutorialStepProcessor.Awake, after it has checked its own references.
        /// </summary>
        public void RegisterStep( TutorialStep step )
            {
            if (step == null)
                return;
            // Registration is idempotent; a processor that registers twice adds the step only
            // once.
            if (_registeredSteps.Contains( step ))
                return;
            _registeredSteps.Add( step );
            }

        #endregion Lifecycle

        #region Eligibility

        private void OnGameStart( GameStartEvent eventData )
            {
            // Validation and backfill run once per manager lifetime, on the first game start,
            // after every step has registered.
            if (!_initialized)
                {
                _initialized = true;
                ValidateRegisteredSteps();
                BackfillCompletedDependencies();
                }

            // A game start always clears the mid-run reset hold before evaluating, so the reset
            // steps can reappear in the new run.
            _suspendedUntilGameStart = false;
            EvaluateEligibility();
            }

        /// <summary>
        /// Catches the two authoring errors that would otherwise fail silently: two steps sharing
        /// an id (they would share one persisted flag and mask each other forever) and a
        /// dependency cycle (the least visible way to leave content permanently out of reach).
        /// </summary>
        private void ValidateRegisteredSteps()
            {
            HashSet<string> ids = new HashSet<string>();

            foreach (TutorialStep step in _registeredSteps)
                {
                if (step == null)
                    continue;

                // A step without an id is skipped for the remaining checks and is never evaluated,
                // since it has no flag to persist.
                if (string.IsNullOrEmpty( step.Id ))
                    {
                    Debug.LogError( $"TUTORIAL VALIDATION : Step on '{step.name}' has no id.", step );
                    continue;
                    }

                if (!ids.Add( step.Id ))
                    Debug.LogError( $"TUTORIAL VALIDATION : Duplicate step id '{step.Id}'.", step );

                if (step.HasMissingReferences())
                    Debug.LogError( $"TUTORIAL VALIDATION : Step '{step.Id}' has an empty entry in one of its object or condition lists, or a condition missing something it listens to.", step );

                if (!step.HasAnyCompletionCondition())
                    Debug.LogError( $"TUTORIAL VALIDATION : Step '{step.Id}' has no completion condition - it could never end by completing.", step );
                }

            DetectDependencyCycles();
            }

        private void DetectDependencyCycles()
            {
            HashSet<TutorialStep> visiting = new HashSet<TutorialStep>();
            HashSet<TutorialStep> settled = new HashSet<TutorialStep>();

            foreach (TutorialStep step in _registeredSteps)
                {
                if (step == null)
                    continue;
                VisitForCycle( step, visiting, settled, new List<TutorialStep>() );
                }
            }

        private void VisitForCycle( TutorialStep step, HashSet<TutorialStep> visiting, HashSet<TutorialStep> settled, List<TutorialStep> path )
            {
            if (settled.Contains( step ))
                return;

            // A step that is still on the current path is reached again, so the path plus this
            // step forms the cycle. Returning here, without marking it settled, lets the outer
            // visit finish it and report each cycle only once per entry.
            if (!visiting.Add( step ))
                {
                List<string> ids = new List<string>();
                foreach (TutorialStep ancestor in path)
                    ids.Add( ancestor.Id );
                Debug.LogError( $"TUTORIAL VALIDATION : Dependency cycle - {string.Join( " -> ", ids )} -> {step.Id}", step );
                return;
                }

            path.Add( step );
            foreach (TutorialStep dependency in step.Dependencies)
                {
                if (dependency != null)
                    VisitForCycle( dependency, visiting, settled, path );
                }
            // The path is shared across the recursion, so each visit pops what it pushed and the
            // caller's path stays intact after the loop.
            path.RemoveAt( path.Count - 1 );

            visiting.Remove( step );
            // A settled step has had its whole dependency tree checked, so later roots that reach
            // it skip it. That keeps the walk linear in steps and edges.
            settled.Add( step );
            }

        /// <summary>
        /// Seeds steps that were already done under a build where they were not tutorial steps at
        /// all. Without this, every tutorial gated behind a backfilled step would silently become
        /// unreachable for that player.
        /// </summary>
        private void BackfillCompletedDependencies()
            {
            PlayerProfile profile = PlayerProfile.Instance;
            if (profile == null)
                return;

            Dictionary<string, TutorialStep> stepsById = new Dictionary<string, TutorialStep>();
            foreach (TutorialStep step in _registeredSteps)
                {
                // The first step registered with an id wins; duplicates are already reported by
                // validation, so the backfill takes one of them and moves on.
                if (step != null && !string.IsNullOrEmpty( step.Id ) && !stepsById.ContainsKey( step.Id ))
                    stepsById[step.Id] = step;
                }

            List<string> backfilled = new List<string>();
            Queue<TutorialStep> pending = new Queue<TutorialStep>();
            foreach (string id in profile.CompletedTutorialStepIds)
                {
                if (stepsById.TryGetValue( id, out TutorialStep step ))
                    pending.Enqueue( step );
                }

            // Breadth-first walk over the dependency graph. A dependency is queued only when
            // SetTutorialStepCompleted reports a change, so a step already marked is never walked
            // twice and a dependency cycle cannot loop here. Example: if C is completed and
            // depends on B, which depends on A, then B and then A are marked, and both appear in
            // the log.
            while (pending.Count > 0)
                {
                TutorialStep done = pending.Dequeue();
                foreach (TutorialStep dependency in done.Dependencies)
                    {
                    if (dependency == null || profile.IsTutorialStepCompleted( dependency.Id ))
                        continue;
                    if (!profile.SetTutorialStepCompleted( dependency.Id ))
                        continue;
                    backfilled.Add( dependency.Id );
                    pending.Enqueue( dependency );
                    }
                }

            if (backfilled.Count == 0)
                return;

            Debug.Log( $"TUTORIAL : Backfilled {backfilled.Count} step(s) as completed - {string.Join( ", ", backfilled )}" );
            profile.Save();
            }

        /// <summary>
        /// Picks the step to run now, if any.
        ///
        /// Never re-run: eligibility is "not completed" rather than "not seen", because a step can
        /// close without completing (a skip) and must stay gone for the player.
        ///
        /// Concurrency: at most one step presents at a time. A step needs no special declaration
        /// for this - it wants to present now and holds the single slot, so any other eligible
        /// step simply waits until that one terminates and is evaluated again.
        /// </summary>
        private void EvaluateEligibility()
            {
            // Nothing is evaluated before the first game start, because steps may still be
            // registering.
            if (!_initialized)
                return;

            if (AccountDataHelper.IsTutorialSuspended())
                {
                LogDebug( "Suspended - no step evaluated." );
                return;
                }

            if (_suspendedUntilGameStart)
                {
                LogDebug( "Reset during this run - no step evaluated until the next game start." );
                return;
                }

            if (HasActiveStep)
                {
                LogDebug( $"Evaluation skipped - '{_activeStep.Id}' still holds the active slot." );
                return;
                }

            // Every armed subscription is dropped before the list is rebuilt. An armed step whose
            // dependency or completion state has changed since it was armed cannot fire on a stale
            // snapshot, and re-arming never subscribes twice.
            DisarmAll();

            string dungeon = GlobalManager.GameContext.CurrentDungeonTag;
            List<TutorialStep> eligible = new List<TutorialStep>();
            foreach (TutorialStep step in _registeredSteps)
                {
                if (step == null || string.IsNullOrEmpty( step.Id ))
                    continue;
                if (AccountDataHelper.IsTutorialStepCompleted( step.Id ))
                    continue;
                if (!step.MatchesDungeon( dungeon ))
                    continue;
                // A step is eligible only when every dependency is recorded as completed, whether
                // it completed or was skipped, since both set the same flag.
                if (!step.DependenciesSatisfied( dependency => AccountDataHelper.IsTutorialStepCompleted( dependency.Id ) ))
                    continue;
                eligible.Add( step );
                }

            if (eligible.Count == 0)
                {
                LogDebug( $"No eligible step for dungeon '{dungeon}'." );
                return;
                }

            // Precedence is respected at the moment of firing, not before: a step waiting on its
            // trigger must not hold the slot out from under a higher priority step that reaches
            // its own trigger first.
            List<TutorialStep> fireNow = new List<TutorialStep>();
            List<TutorialStep> waiting = new List<TutorialStep>();
            foreach (TutorialStep step in eligible)
                {
                if (step.TriggerConditions == null || step.TriggerConditions.Count == 0)
                    fireNow.Add( step );
                else
                    waiting.Add( step );
                }

            // Waiting steps are armed before any step fires, so a step that fires now does not
            // stop others from arming; if one of them matches while this step holds the slot, it
            // is refused and logged.
            foreach (TutorialStep step in waiting)
                Arm( step );

            if (fireNow.Count == 0)
                return;

            if (fireNow.Count > 1)
                {
                List<string> ids = new List<string>();
                foreach (TutorialStep step in fireNow)
                    ids.Add( step.Id );
                Debug.LogError( $"TUTORIAL : {fireNow.Count} steps want to start at once ({string.Join( ", ", ids )}). " +
                                $"Concurrency is an authoring error - triggering only the first. Give the others a dependency on it, or a trigger condition." );
                }

            LogDebug( $"'{fireNow[0].Id}' has no trigger condition - firing on eligibility." );
            // Only the first step, in registration order, fires. The others in fireNow stay
            // unarmed and are picked up again on the next evaluation after this step ends.
            TriggerStep( fireNow[0] );
            }

        private void Arm( TutorialStep step )
            {
            _armedSteps.Add( step );
            step.SubscribeTriggerConditions( () => OnTriggerConditionMatched( step ) );
            LogDebug( $"'{step.Id}' armed on {step.TriggerConditions.Count} trigger condition(s)." );
            }

        private void OnTriggerConditionMatched( TutorialStep step )
            {
            // Conditions can match in any order; only a step whose list has actually completed
            // fires, and a callback for a step already gone is ignored.
            if (!step.AnyTriggerSatisfied())
                return;

            // The refused step has already been unsubscribed by nothing here, so it stays armed;
            // it is dropped on the next DisarmAll.
            if (HasActiveStep)
                {
                // Refusing the new step beats talking over the step already on screen; the next
                // OnGameStart re-evaluates from scratch.
                Debug.LogError( $"TUTORIAL : '{step.Id}' triggered while '{_activeStep.Id}' is active. " +
                                $"Refusing the new step - concurrency is an authoring error. Give '{step.Id}' a dependency on '{_activeStep.Id}' if it should wait its turn." );
                return;
                }

            TriggerStep( step );
            }

        private void DisarmAll()
            {
            foreach (TutorialStep step in _armedSteps)
                step?.UnsubscribeTriggerConditions();
            _armedSteps.Clear();
            }

        #endregion Eligibility

        #region Lifecycle - step

        /// <summary>
        /// Holds the slot and suppresses the step's declared interactions. The presentation is
        /// deferred - see PresentationDelaySeconds on the asset.
        /// </summary>
        private void TriggerStep( TutorialStep step )
            {
            // The step leaves the armed list here, so DisarmAll and teardown never release its
            // trigger subscription a second time, and a later trigger match cannot fire it twice.
            step.UnsubscribeTriggerConditions();
            _armedSteps.Remove( step );

            // The slot is taken before the suppression, the setup and the completion subscription,
            // so any re-entrant trigger callback during them already sees HasActiveStep and is
            // refused.
            _activeStep = step;

            InteractionLayer.Suppress( step, step.SuppressedInteractions );
            step.ApplyObjectSetup();
            step.SubscribeCompletionConditions( OnCompletionConditionMatched );

            // The countdown starts only after the slot is held; Update counts it down on unscaled
            // time. A delay of 0 or less presents on the very next Update.
            _presentationCountdown = step.PresentationDelaySeconds;
            LogDebug( $"'{step.Id}' triggered - suppressing {step.SuppressedInteractions}, presenting in {_presentationCountdown:0.##}s." );

            // A completion condition that is already true at trigger time must end the step
            // even if nothing relevant fires again.
            OnCompletionConditionMatched();
            }

        /// <summary>
        /// Re-evaluated on each match rather than latched per condition, so a step only ends
        /// once the step itself reports its completion satisfied.
        /// </summary>
        private void OnCompletionConditionMatched()
            {
            // A guard for callbacks that arrive after termination or teardown has cleared the
            // slot.
            if (_activeStep == null)
                return;
            if (!_activeStep.CompletionSatisfied())
                return;
            Terminate( TutorialTerminationEnum.COMPLETED );
            }

        private void Update()
            {
            // A negative countdown means presentation has already happened or no step is active.
            if (_presentationCountdown < 0f || _activeStep == null)
                return;

            // Unscaled time keeps the countdown running while the game is paused at Time.timeScale
            // 0.
            _presentationCountdown -= Time.unscaledDeltaTime;
            if (_presentationCountdown > 0f)
                return;

            _presentationCountdown = -1f;
            // A step's own fade value overrides the manager default; the dialog uses the same
            // duration so both appear together.
            float fadeInSeconds = _activeStep.ResolveFadeInSeconds( _presentationFadeInSeconds );
            _activeStep.ShowPresentation( fadeInSeconds );
            if (_activeStep.ShowsCommonDialog)
                ShowCommonDialog( fadeInSeconds );
            LogDebug( $"'{_activeStep.Id}' presented (fading in over {fadeInSeconds:0.##}s{(_activeStep.OverridesFadeDurations ? ", step override" : "")})." );
            }

        private void LateUpdate()
            {
            if (!_reevaluationRequested)
                return;
            _reevaluationRequested = false;
            EvaluateEligibility();
            }

        /// <summary>
        /// The one place an active step ends. Everything that can end a tutorial funnels here -
        /// condition matched, skip, skip-all, teardown - so suppression, presentation and the
        /// persisted completion flag always change together or not at all.
        /// </summary>
        public void Terminate( TutorialTerminationEnum outcome )
            {
            if (_activeStep == null)
                return;

            TutorialStep step = _activeStep;

            // Every end but a forced one records the step as done, so a skipped step stays gone
            // for the player. A teardown leaves it to be offered again.
            if (outcome != TutorialTerminationEnum.FORCED)
                AccountDataHelper.SetTutorialStepCompleted( step.Id );

            step.UnsubscribeCompletionConditions();
            // A completed step holds its presentation before it goes. A skip or a teardown
            // hides without holding.
            float holdSeconds = outcome == TutorialTerminationEnum.COMPLETED ? step.PresentationHoldSeconds : 0f;
            // A forced end passes true so the presentation is dropped without its fade, matching
            // the tooltip's note that teardown skips the fade-out entirely; only a completion
            // waits out the hold first.
            step.HidePresentation( step.ResolveFadeOutSeconds( _presentationFadeOutSeconds ), holdSeconds, outcome == TutorialTerminationEnum.FORCED );

            if (_commonDialog != null)
                _commonDialog.Hide( step.ResolveFadeOutSeconds( _presentationFadeOutSeconds ), outcome == TutorialTerminationEnum.FORCED );

            // Object setup is restored before the interactions are withdrawn, the reverse of
            // TriggerStep's order, so the player cannot act on objects still in their tutorial
            // state.
            step.RestoreObjectSetup();
            InteractionLayer.Withdraw( step );

            // The countdown is reset with the slot; otherwise a step that ended before presenting
            // would leave the countdown running, and Update guards on both.
            _activeStep = null;
            _presentationCountdown = -1f;

            LogDebug( $"'{step.Id}' terminated ({outcome})." );

            // A forced end never queues a re-evaluation: teardown must leave nothing to pick up in
            // the next LateUpdate, and the next OnGameStart re-evaluates from scratch anyway.
            if (outcome != TutorialTerminationEnum.FORCED)
                _reevaluationRequested = true;
            }

        /// <summary>
        /// Returns to the main menu: restore any object setup the run hid, release the
        /// suppressions, and end every presentation instantly. Not a skip - completions were
        /// already recorded persistently, and the next run re-evaluates from scratch.
        /// </summary>
        public void OnRunTornDown()
            {
            Terminate( TutorialTerminationEnum.FORCED );
            DisarmAll();

            // Every registered step is hidden, not only the active one, because a completed step
            // may still be holding or fading out its presentation when the run ends.
            foreach (TutorialStep step in _registeredSteps)
                {
                if (step != null)
                    step.ForceHidePresentationImmediate();
                }

            if (_commonDialog != null)
                _commonDialog.HideImmediate();

            // Any pending re-evaluation is cancelled, so a termination just before teardown cannot
            // start a new step in the next LateUpdate.
            _reevaluationRequested = false;
            // _suspendedUntilGameStart is deliberately NOT cleared here: for a tutorial reset
            // during a run it is set after this runs, and the next game start clears it.
            }

        #endregion Lifecycle - step

        #region Skip controls

        /// <summary>
        /// The Skip button's action. No-op when nothing is on screen.
        /// </summary>
        public void SkipCurrentStep()
            {
            if (_activeStep == null)
                return;
            Terminate( TutorialTerminationEnum.SKIPPED );
            }

        /// <summary>
        /// Skips the current step and blocks every step from presenting until the player clears
        /// it from the account menu. Blocked rather than removed from the step registry, so
        /// clearing it restores normal behaviour without any re-discovery of the content.
        /// </summary>
        public void SkipAllTutorials()
            {
            AccountDataHelper.SetTutorialSuspended( true );

            // Terminating as skipped also records this step as completed. Without an active step,
            // the dialog may still be fading, so it is hidden directly.
            if (_activeStep != null)
                Terminate( TutorialTerminationEnum.SKIPPED );
            else if (_commonDialog != null)
                _commonDialog.Hide( _presentationFadeOutSeconds, false );

            // Armed steps are released as well: the suspended flag stops new evaluations, but an
            // already subscribed trigger would otherwise still fire.
            DisarmAll();
            }

        public void ClearSkipAllTutorials()
            {
            AccountDataHelper.SetTutorialSuspended( false );
            // Re-evaluation is deferred to LateUpdate, like any other termination, rather than run
            // in the middle of the menu's callback.
            _reevaluationRequested = true;
            }

        /// <summary>
        /// Clears every tutorial's completed state.
        ///
        /// Mid-run the re-arm waits for the next game start: the step behind the current
        /// eligibility snapshot would otherwise re-present itself behind the very screen the
        /// player is on to undo it, with its object setup yanked out from under them.
        /// </summary>
        public void ResetTutorials()
            {
            // Teardown runs first so the active step ends as forced, without writing completion,
            // before every completion is cleared.
            OnRunTornDown();

            PlayerProfile profile = PlayerProfile.Instance;
            if (profile == null)
                return;

            profile.ClearTutorialStepCompletions();
            profile.SetSkipAllTutorials( false );
            profile.Save();

            GameManager gameManager = GlobalManager.GameManager;
            // This is set after OnRunTornDown, which leaves it untouched; the next OnGameStart
            // clears it. With no game manager, steps resume at once on the next evaluation.
            _suspendedUntilGameStart = gameManager != null && gameManager.RunIsOnScreen;
            LogDebug( $"Tutorials reset{(_suspendedUntilGameStart ? " - steps resume at the next game start" : "")}." );
            }

        #endregion Skip controls

        #region Common dialog

        /// <summary>
        /// Shows the common dialog beside the step that just presented. One shared dialog rather
        /// than one per step.
        /// </summary>
        private void ShowCommonDialog( float fadeInSeconds )
            {
            if (_commonDialog == null)
                {
                // Reported once per manager so a missing dialog does not log on every step.
                if (!_missingCommonDialogReported)
                    {
                    _missingCommonDialogReported = true;
                    Debug.LogError( "TUTORIAL : No common tutorial dialog assigned - steps present without their skip controls. Run Tools/Claude/Tutorial/Rebuild Scene Objects.", this );
                    }
                return;
                }

            _commonDialog.Show( fadeInSeconds );
            }

        #endregion Common dialog

        #region Debug

        private void LogDebug( string message )
            {
            if (_debugLog)
                Debug.Log( $"TUTORIAL : {message}" );
            }

        #endregion Debug
        }
    }
