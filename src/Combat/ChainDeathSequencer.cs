using System.Collections.Generic;
using Encounters;
using Enums;
using Events;
using Game;
using Managers;
using UnityEngine;

namespace Combat
{
    /// <summary>
    /// Keeps a multi-hit card's deaths in the order the strikes landed and legible.
    ///
    ///  - **While a card is swinging** (between `BeginCombatSwing` and `EndCombatSwing`)
    ///    a death is held in the queue instead of terminating inline.
    ///  - **Each queued death waits out `ChainDeathDelay`** before the next one resolves,
    ///    tracked against the game clock.
    ///  - **Interaction is disabled** while anything waits (`DisableInteraction`) and
    ///    re-enabled once the queue drains.
    ///
    /// When no card is swinging and nothing is waiting, `TryDeferDeath` lets a death
    /// resolve inline.
    /// </summary>
    public class ChainDeathSequencer : MonoBehaviour
    {
        [Tooltip("Log every pacing decision - inline, queued, resolved - with the time and the encounter. Turn this on when deaths look concurrent: a death that logs 'inline' while another is resolving is one the pacing let through.")]
        [SerializeField] private bool _debugLog;

        /// <summary>
        /// A linked list because reserved deaths are inserted at the front section while deferred
        /// ones join the back; only the head is ever removed.
        /// </summary>
        private readonly LinkedList<PendingDeath> _queue = new LinkedList<PendingDeath>();
        /// <summary>
        /// The most recently reserved entry; while still in the queue, the next reservation goes
        /// right after it.
        /// </summary>
        private LinkedListNode<PendingDeath> _lastReservedNode;
        /// <summary>
        /// Counts open card swings; any value above zero makes TryDeferDeath hold every new death.
        /// </summary>
        private int _combatSwingDepth;
        /// <summary>
        /// Guards against taking or releasing DisableInteraction twice, so each hold is matched by
        /// exactly one EnableInteraction.
        /// </summary>
        private bool _interactionHeld;
        /// <summary>
        /// Starts at negative infinity so the first death always passes the spacing check and can
        /// resolve inline.
        /// </summary>
        private float _lastResolvedTime = float.NegativeInfinity;
        /// <summary>
        /// Set only for the duration of Terminate, so a controller calling back into TryDeferDeath
        /// from its own termination is let through instead of being queued behind itself.
        /// </summary>
        private EncounterController _resolvingController;

        public bool HasPendingDeaths => _queue.Count > 0;

        private void Awake()
        {
            GameEventDispatcher.OnGameStart += OnGameStart;
            GameEventDispatcher.OnGameEnd += OnGameEnd;
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnGameStart -= OnGameStart;
            GameEventDispatcher.OnGameEnd -= OnGameEnd;
        }

        private void OnDisable()
        {
            // Dropping the queue here also gives back any interaction hold, so a disabled
            // sequencer never leaves the game locked.
            Clear();
        }

        /// <summary>
        /// Brackets one card's sequence of strikes. Deaths landed while the swing is
        /// in flight are held. Re-entrant: nested swings are counted.
        /// </summary>
        public void BeginCombatSwing()
        {
            _combatSwingDepth++;
        }

        /// <summary>
        /// Leaves a card swing opened by <see cref="BeginCombatSwing"/>, and nothing
        /// else: a held encounter is resolved by the sequencer's own tick
        /// (<see cref="FixedUpdate"/>), not by the card that hit it.
        /// </summary>
        public void EndCombatSwing()
        {
            // Clamped at zero so an unmatched EndCombatSwing cannot push the depth negative and
            // make the next swing count as closed.
            _combatSwingDepth = Mathf.Max(0, _combatSwingDepth - 1);
        }

        /// <summary>
        /// Puts a creature's death ahead of any deferred death (after earlier reservations), marks its encounter as
        /// death-pending and takes the interaction hold, synchronously.
        ///
        /// Safe to run more than once for the same creature: an encounter that is
        /// already terminated or already death-pending is ignored.
        /// </summary>
        /// <param name="unitGameObject">The creature's own game object; its encounter
        /// controller is looked up in its parents.</param>
        public void ReserveDeathSlot(GameObject unitGameObject)
        {
            if (unitGameObject == null)
            {
                return;
            }

            EncounterController controller = unitGameObject.GetComponentInParent<EncounterController>();
            // Checking DeathPending is what makes repeated reservations for one creature harmless;
            // the second call finds the flag already set.
            if (controller == null || controller.Terminated || controller.DeathPending)
            {
                return;
            }

            // Inserted after earlier reservations but before anything deferred earlier, keeping
            // the order the strikes landed.
            var pendingDeath = new PendingDeath(controller, EncounterOutcome.DEFEATED);
            _lastReservedNode = _lastReservedNode != null && _lastReservedNode.List == _queue
                ? _queue.AddAfter(_lastReservedNode, pendingDeath)
                : _queue.AddFirst(pendingDeath);
            // Marked before anything else can run, so a later TryDeferDeath for this controller
            // takes the duplicate branch and returns true.
            controller.MarkDeathPending();
            AcquireInteractionHold();
            LogDebug(
                $"RESERVE {Describe(controller)} ahead of deferred deaths (" +
                $"queue {_queue.Count})");
        }

        /// <summary>
        /// Asks for a death to be paced.
        ///
        /// Returns <c>true</c>, and the death waits, when a card swing is in flight,
        /// another death is still queued, or the last resolution was less than one
        /// `ChainDeathDelay` ago. Returns <c>false</c> - resolve inline - otherwise.
        ///
        /// When `ChainDeathDelay` resolves to zero or less every death resolves inline
        /// and this always returns false.
        /// </summary>
        public bool TryDeferDeath(EncounterController controller, EncounterOutcome outcome)
        {
            if (controller == null)
            {
                return false;
            }

            // Must come before the DeathPending check, because the controller being resolved is
            // still marked death-pending and would otherwise be swallowed as a duplicate.
            if (controller == _resolvingController)
            {
                // The controller being resolved right now is calling back in; let it through.
                LogDebug($"resolve-self {Describe(controller)}");
                return false;
            }

            if (controller.DeathPending)
            {
                // Already queued or already in flight - the first call wins.
                LogDebug($"duplicate {Describe(controller)} - already queued, ignored");
                // Returns true so the caller does not terminate it a second time; the queued entry
                // will.
                return true;
            }

            float delay = ResolveDelay();
            if (delay <= 0f)
            {
                // With pacing off, the clock is still stamped so spacing picks up correctly if the
                // delay later becomes positive.
                _lastResolvedTime = Time.time;
                return false;
            }

            // Inline only when nothing is swinging or queued and at least one delay has passed,
            // e.g. delay 0.4 and last resolution 0.5 s ago resolves now, 0.3 s ago queues.
            bool quiet = _combatSwingDepth == 0 && _queue.Count == 0;
            if (quiet && Time.time - _lastResolvedTime >= delay)
            {
                LogDebug($"INLINE {Describe(controller)} (delay {delay:0.###}, " +
                         $"since last {Time.time - _lastResolvedTime:0.###})");
                // Stamped here too, so the next death is spaced from this inline one.
                _lastResolvedTime = Time.time;
                return false;
            }

            _queue.AddLast(new PendingDeath(controller, outcome));
            AcquireInteractionHold();
            LogDebug($"QUEUE {Describe(controller)} (position {_queue.Count}, " +
                     $"since last {Time.time - _lastResolvedTime:0.###})");
            return true;
        }

        /// <summary>
        /// Drops the queue without resolving anything, resets the pacing and the swing
        /// depth, and releases the interaction hold.
        /// </summary>
        public void Clear()
        {
            _queue.Clear();
            // Reset to negative infinity so the first death after a clear is not held by spacing
            // from a previous run.
            _lastResolvedTime = float.NegativeInfinity;
            _combatSwingDepth = 0;
            ReleaseInteractionHold();
        }

        /// <summary>
        /// Resolves one queued death at a time, spaced by `ChainDeathDelay`.
        /// </summary>
        private void FixedUpdate()
        {
            if (_queue.Count == 0)
            {
                return;
            }

            float delay = ResolveDelay();
            // A non-positive delay skips the wait entirely and the queue drains one entry per
            // fixed step.
            if (delay > 0f && Time.time - _lastResolvedTime < delay)
            {
                return;
            }

            // The head is held while its combat panel is still open; nothing behind it resolves
            // either, so order is kept.
            if (HeadIsOpenCombatEncounter())
            {
                return;
            }

            ResolveNext();
            // The hold is released only once the queue is empty, so interaction stays locked
            // across the whole chain.
            if (_queue.Count == 0)
            {
                ReleaseInteractionHold();
            }
        }

        /// <summary>
        /// True while the head of the queue is the encounter of the combat that is
        /// still ongoing - its death waits until the combat has closed.
        /// </summary>
        private bool HeadIsOpenCombatEncounter()
        {
            if (GlobalManager.Instance == null)
            {
                return false;
            }

            CombatController combatController = GlobalManager.CombatController;
            if (combatController == null || !combatController.CombatIsOngoing)
            {
                return false;
            }

            EncounterController head = _queue.First.Value.Controller;
            return head != null && head == combatController.EncounterControllerCombat;
        }

        private void ResolveNext()
        {
            // Loops only to skip entries whose controller was destroyed or terminated while
            // waiting; at most one live death resolves per call.
            while (_queue.Count > 0)
            {
                PendingDeath pending = _queue.First.Value;
                _queue.RemoveFirst();
                if (pending.Controller == null || pending.Controller.Terminated)
                {
                    // Destroyed (or already torn down) while it waited - resolve the next one instead.
                    continue;
                }

                // Stamped before Terminate so deaths deferred during the termination are spaced
                // from this one.
                _lastResolvedTime = Time.time;
                LogDebug($"RESOLVE {Describe(pending.Controller)} (queue now {_queue.Count})");
                _resolvingController = pending.Controller;
                // finally clears the resolving marker even if Terminate throws, otherwise that
                // controller would bypass pacing forever.
                try
                {
                    pending.Controller.Terminate(pending.Outcome);
                }
                finally
                {
                    _resolvingController = null;
                }

                return;
            }
        }

        /// <summary>
        /// How long a held death waits before resolving, scaled by the animation speed
        /// settings. Zero when there is no global manager or no game settings.
        /// </summary>
        private static float ResolveDelay()
        {
            if (GlobalManager.Instance == null)
            {
                return 0f;
            }

            GameSettings settings = GlobalManager.GameSettings;
            if (settings == null)
            {
                return 0f;
            }

            return Settings.AnimationSpeed.Scale(
                Settings.AnimationSpeedCategory.CHAIN_DEATH,
                settings.ChainDeathDelay);
        }

        /// <summary>
        /// Takes one `DisableInteraction` hold, balanced by exactly one
        /// <see cref="ReleaseInteractionHold"/>.
        /// </summary>
        private void AcquireInteractionHold()
        {
            if (_interactionHeld)
            {
                return;
            }

            GameContext gameContext = GameContextOrNull();
            if (gameContext == null)
            {
                // With no context nothing is held and the flag stays false, so the matching
                // release does nothing either.
                return;
            }

            gameContext.DisableInteraction();
            _interactionHeld = true;
        }

        private void ReleaseInteractionHold()
        {
            if (!_interactionHeld)
            {
                return;
            }

            // Flag cleared before EnableInteraction so a re-entrant release from that call cannot
            // enable twice.
            _interactionHeld = false;
            GameContextOrNull()?.EnableInteraction();
        }

        /// <summary>
        /// Logs an encounter's termination as it runs, with the death being resolved
        /// and the queue length at that moment.
        /// </summary>
        public void LogTerminationRunning(EncounterController controller, EncounterOutcome outcome)
        {
            LogDebug($"TERMINATE-BODY {Describe(controller)} outcome={outcome} " +
                     $"(resolving={Describe(_resolvingController)}, queue {_queue.Count})");
        }

        private void LogDebug(string message)
        {
            if (!_debugLog)
            {
                return;
            }

            Debug.Log($"CHAIN DEATH [{Time.time:0.###}] {message}");
        }

        private static string Describe(EncounterController controller)
        {
            if (controller == null)
            {
                return "<null>";
            }

            GameEntities.GameEntity entity = controller.EncounterGameEntity;
            return entity == null ? controller.name : $"{controller.name}/{entity.name}";
        }

        /// <summary>
        /// The game context, or null when there is no global manager or no live context.
        /// </summary>
        private static GameContext GameContextOrNull()
        {
            if (GlobalManager.Instance == null)
            {
                return null;
            }

            GameContext gameContext = GlobalManager.GameContext;
            // Compares through Unity's overloaded null, so a destroyed context is returned as a
            // true null and the ?. in ReleaseInteractionHold skips it.
            return gameContext == null ? null : gameContext;
        }

        private void OnGameStart(GameStartEvent eventData)
        {
            Clear();
        }

        private void OnGameEnd(GameEndEvent eventData)
        {
            Clear();
        }

        private readonly struct PendingDeath
        {
            public readonly EncounterController Controller;
            public readonly EncounterOutcome Outcome;

            public PendingDeath(EncounterController controller, EncounterOutcome outcome)
            {
                Controller = controller;
                Outcome = outcome;
            }
        }
    }
}
