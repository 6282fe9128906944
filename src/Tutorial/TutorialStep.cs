using System;
using System.Collections.Generic;
using DG.Tweening;
using Enums;
using Tutorial.Conditions;
using UnityEngine;

namespace Tutorial
{
    /// <summary>
    /// One step of the tutorial.
    ///
    /// A step names what it waits for (its conditions), what being waited for means (the presentation
    /// the player is shown), and how the rest of the game behaves while that happens (the object
    /// setup and the interaction mask). Steps register themselves with <see cref="TutorialManager"/>.
    /// </summary>
    public class TutorialStep : MonoBehaviour
    {
        [Header("Identity")]
        [SerializeField] private string _id;

        /// <summary>
        /// AND unless set to OR: every listed dependency must be completed; a null entry fails AND
        /// but is skipped under OR.
        /// </summary>
        [SerializeField] private TutorialCombinationEnum _dependencyCombination;

        [Header("Presentation")]
        [Tooltip("Seconds of UNSCALED time between triggering and showing the presentation. Completing inside this " +
                 "window means the presentation is never shown at all.")]
        [SerializeField] private float _presentationDelaySeconds;

        [Tooltip("Usually a tutorial dialog. Enabled at t=delay, restored at termination.")]
        [SerializeField] private GameObject _presentationObject;

        [Tooltip("Use this step's own fade durations instead of the ones on TutorialManager. Off means the step " +
                 "follows the house style, which is what most steps should do.")]
        [SerializeField] private bool _overrideFadeDurations;

        [Tooltip("Seconds the presentation stays fully visible after the step completes, before the fade-out " +
                 "starts. A beat to read the result. Per step, since it is about this step's content. " +
                 "0 starts fading at once.")]
        [SerializeField] private float _presentationHoldSeconds;

        /// <summary>
        /// Same AND/OR rule as the dependencies; anything but OR requires every completion
        /// condition, and a null entry fails AND.
        /// </summary>
        [SerializeField] private TutorialCombinationEnum _completionCombination;

        private bool _capturedPresentationActive;
        private CanvasGroup _presentationCanvasGroup;
        private Tween _presentationFade;
        private bool _presentationApplied;

        /// The step's id.
        public string Id => _id;

        public IReadOnlyList<TutorialStep> Dependencies => _dependencies;
        public IReadOnlyList<string> DungeonTags => _dungeonTags;
        public IReadOnlyList<TutorialCondition> TriggerConditions => _triggerConditions;
        public IReadOnlyList<TutorialCondition> CompletionConditions => _completionConditions;
        /// <summary>
        /// Negative delays from the inspector are clamped to zero, so a step never waits a negative
        /// time.
        /// </summary>
        public float PresentationDelaySeconds => Mathf.Max(0f, _presentationDelaySeconds);
        public GameObject PresentationObject => _presentationObject;

        public bool ShowsCommonDialog => _showCommonDialog;
        public InteractionCategoryEnum AllowedInteractions => _allowedInteractions;
        /// <summary>
        /// Complement of the allowed mask within ALL, e.g. allowing only one category suppresses
        /// every other category and nothing outside ALL.
        /// </summary>
        public InteractionCategoryEnum SuppressedInteractions => InteractionCategoryEnum.ALL & ~_allowedInteractions;

        public bool OverridesFadeDurations => _overrideFadeDurations;

        /// The step's own fade-in when it overrides, the manager's default otherwise.
        public float ResolveFadeInSeconds(float systemDefaultSeconds) =>
            _overrideFadeDurations ? Mathf.Max(0f, _fadeInSeconds) : systemDefaultSeconds;

        /// <summary>
        /// Mirrors ResolveFadeInSeconds: a negative override clamps to zero, which means an instant
        /// fade-out.
        /// </summary>
        public float ResolveFadeOutSeconds(float systemDefaultSeconds) =>
            _overrideFadeDurations ? Mathf.Max(0f, _fadeOutSeconds) : systemDefaultSeconds;

        public float PresentationHoldSeconds => Mathf.Max(0f, _presentationHoldSeconds);

        // =============================================================
        // Lifecycle
        // =============================================================

        private void Start()
        {
            // Steps register in Start, so the manager must already exist by then; a step without
            // one stays unregistered and never runs.
            if (TutorialManager.Instance == null)
            {
                Debug.LogError($"TUTORIAL STEP : '{_id}' has no TutorialManager to register with.", this);
                return;
            }

            TutorialManager.Instance.RegisterStep(this);
        }

        /// With AND every dependency must be completed, with OR any one. No dependencies is always satisfied.
        public bool DependenciesSatisfied(Func<TutorialStep, bool> isCompleted)
        {
            if (_dependencies == null || _dependencies.Count == 0)
                return true;

            // Any value other than OR falls through to the AND branch below.
            if (_dependencyCombination == TutorialCombinationEnum.OR)
            {
                foreach (var dependency in _dependencies)
                {
                    if (dependency != null && isCompleted(dependency))
                        return true;
                }

                return false;
            }

            foreach (var dependency in _dependencies)
            {
                if (dependency == null || !isCompleted(dependency))
                    return false;
            }

            return true;
        }

        public bool MatchesDungeon(string dungeonTag)
        {
            // An empty tag list matches every dungeon; otherwise the match is an exact,
            // case-sensitive string comparison.
            if (_dungeonTags == null || _dungeonTags.Count == 0)
                return true;

            return _dungeonTags.Contains(dungeonTag);
        }

        public bool CompletionSatisfied()
        {
            // No completion conditions returns false here, unlike empty dependencies, so such a
            // step never completes on its own.
            if (_completionConditions == null || _completionConditions.Count == 0)
                return false;

            if (_completionCombination == TutorialCombinationEnum.OR)
            {
                foreach (var condition in _completionConditions)
                {
                    if (condition != null && condition.IsSatisfied)
                        return true;
                }

                return false;
            }

            foreach (var condition in _completionConditions)
            {
                if (condition == null || !condition.IsSatisfied)
                    return false;
            }

            return true;
        }

        public void SubscribeCompletionConditions(Action onMatch)
        {
            if (_completionConditions == null)
                return;

            foreach (var condition in _completionConditions)
            {
                if (condition == null)
                    continue;

                // Progress is reset before subscribing so a match raised during OnSubscribe is not
                // wiped out.
                condition.ResetProgress();
                condition.Subscribe(onMatch);
            }
        }

        public void UnsubscribeCompletionConditions()
        {
            if (_completionConditions == null)
                return;

            foreach (var condition in _completionConditions)
                condition?.Unsubscribe();
        }

        public void SubscribeTriggerConditions(Action onMatch)
        {
            if (_triggerConditions == null)
                return;

            foreach (var condition in _triggerConditions)
            {
                if (condition == null)
                    continue;

                // Same order as the completion conditions: reset first, then subscribe.
                condition.ResetProgress();
                condition.Subscribe(onMatch);
            }
        }

        public void UnsubscribeTriggerConditions()
        {
            if (_triggerConditions == null)
                return;

            foreach (var condition in _triggerConditions)
                condition?.Unsubscribe();
        }

        /// True when any trigger condition has already matched.
        public bool AnyTriggerSatisfied()
        {
            // Returns false for an empty list too; the caller decides what an empty trigger list
            // means.
            if (_triggerConditions == null)
                return false;

            foreach (var condition in _triggerConditions)
            {
                if (condition != null && condition.IsSatisfied)
                    return true;
            }

            return false;
        }

        // --- object setup ------------------------------------------

        /// Applies the step's object setup: each object's active state is captured before it is changed,
        /// so RestoreObjectSetup can put it back. The presentation starts hidden.
        public void ApplyObjectSetup()
        {
            // Captured states belong to one application only; clearing keeps a previous run's
            // states from leaking into this restore.
            _capturedActiveStates.Clear();

            CaptureAndSet(_objectsToEnable, true);
            CaptureAndSet(_objectsToDisable, false);

            if (_presentationObject != null)
            {
                // The wipe is immediate by design. A fade still running from the step before is
                // completed here, or the next presentation inherits a half-dead canvas group with its
                // alpha at whatever the dying tween had got to.
                var canvasGroup = ResolvePresentationCanvasGroup();

                if (canvasGroup != null)
                {
                    // Completing the tweens on the canvas group settles any fade left running by
                    // the previous step before alpha is reset.
                    canvasGroup.DOComplete();
                }

                // Captured before hiding, so termination restores the authored active state rather
                // than the tutorial's own.
                _capturedPresentationActive = _presentationObject.activeSelf;

                _presentationFade?.Kill();
                _presentationFade = null;

                _presentationObject.SetActive(false);
                _presentationApplied = true;

                if (canvasGroup != null)
                {
                    // Alpha starts at zero, so an instant show or a fade-in always begins from
                    // fully transparent.
                    canvasGroup.alpha = 0f;
                }
            }
        }

        /// Shows the presentation, fading in over the given duration. The duration is the manager's
        /// house style unless the step overrides it - see TutorialStep.OverridesFadeDurations.
        /// Zero means instant.
        public void ShowPresentation(float fadeInSeconds)
        {
            if (_presentationObject == null)
                return;

            // A previous step's fade-out may still be running.
            _presentationFade?.Kill();
            _presentationFade = null;

            // The object is activated before the canvas group is resolved, so a group added here
            // exists on an active object.
            _presentationObject.SetActive(true);

            var canvasGroup = ResolvePresentationCanvasGroup();

            if (canvasGroup == null)
                return;

            // Interactive and blocking raycasts from the start of the fade-in.
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;

            if (fadeInSeconds <= 0f)
            {
                canvasGroup.alpha = 1f;
                return;
            }

            canvasGroup.alpha = 0f;

            // SetUpdate(true) runs the fade on unscaled time, so it still plays while the game is
            // paused or slowed.
            _presentationFade = canvasGroup.DOFade(1f, fadeInSeconds).SetUpdate(true);
        }

        /// Hides the presentation. immediate = snap instead of fade, used when a conflicting step takes
        /// over. holdSeconds waits that long at full alpha before the fade starts - the beat between the
        /// summary appearing and it dissolving.
        public void HidePresentation(float fadeOutSeconds, float holdSeconds, bool immediate)
        {
            if (_presentationObject == null)
                return;

            _presentationFade?.Kill();
            _presentationFade = null;

            var canvasGroup = ResolvePresentationCanvasGroup();

            if (canvasGroup != null)
            {
                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
            }

            // An inactive object or a missing canvas group cannot fade, so it is restored at once
            // instead.
            var purge = immediate || canvasGroup == null || !_presentationObject.activeInHierarchy;

            if (purge || (fadeOutSeconds <= 0f && holdSeconds <= 0f))
            {
                RestorePresentationToCaptured(canvasGroup);
                return;
            }

            // Example: hold 1 and fade 0.2 keeps the dialog fully visible for 1 s and transparent
            // after 1.2 s, unscaled.
            _presentationFade = canvasGroup
                .DOFade(0f, fadeOutSeconds)
                .SetDelay(holdSeconds)
                .SetUpdate(true)
                .OnComplete(() => RestorePresentationToCaptured(canvasGroup));
        }

        /// Synchronous immediate hide. Used during gameplay apply/clear transitions where the tutorial
        /// object must not remain visible for a frame.
        public void ForceHidePresentationImmediate()
        {
            // Does nothing unless ApplyObjectSetup ran and nothing has restored the presentation
            // since.
            if (!_presentationApplied)
                return;

            HidePresentation(0f, 0f, true);
        }

        /// Restores to the state captured at overlay application, and puts alpha back to full so a dialog
        /// left at 0 from the fade does not poison the next activation.
        private void RestorePresentationToCaptured(CanvasGroup canvasGroup)
        {
            if (_presentationObject == null)
                return;

            // Cleared first, so a later forced hide after a completed fade-out restores nothing
            // twice.
            _presentationApplied = false;

            _presentationObject.SetActive(_capturedPresentationActive);

            // Alpha goes back to 1 even when the captured state is inactive, so the object is
            // fully visible when something else shows it later.
            if (canvasGroup != null)
                canvasGroup.alpha = 1f;
        }

        /// Cached after the first lookup; a canvas group is added when the object has none.
        private CanvasGroup ResolvePresentationCanvasGroup()
        {
            if (_presentationCanvasGroup != null)
                return _presentationCanvasGroup;

            if (_presentationObject == null)
                return null;

            _presentationCanvasGroup = _presentationObject.GetComponent<CanvasGroup>();

            // Adding a canvas group when none exists guarantees the fades have something to act
            // on.
            if (_presentationCanvasGroup == null)
                _presentationCanvasGroup = _presentationObject.AddComponent<CanvasGroup>();

            return _presentationCanvasGroup;
        }

        public void RestoreObjectSetup()
        {
            foreach (var entry in _capturedActiveStates)
            {
                if (entry.Key == null)
                    continue;

                entry.Key.SetActive(entry.Value);
            }

            _capturedActiveStates.Clear();
        }

        private void CaptureAndSet(List<GameObject> objects, bool active)
        {
            if (objects == null)
                return;

            foreach (var gameObject in objects)
            {
                if (gameObject == null)
                    continue;

                // The first capture wins: an object listed in both lists keeps its original state
                // rather than the one set by the enable pass.
                if (!_capturedActiveStates.ContainsKey(gameObject))
                    _capturedActiveStates[gameObject] = gameObject.activeSelf;

                // An object listed in both lists ends disabled, because the disable pass runs
                // second.
                gameObject.SetActive(active);
            }
        }

        // --- validation hooks --------------------------------------

        /// A step with no completion condition can never complete.
        public bool HasAnyCompletionCondition() =>
            _completionConditions != null && _completionConditions.Count > 0;

        public bool HasMissingReferences()
        {
            // Null entries count as missing because the checks above treat them as unsatisfied
            // under AND.
            if (_dependencies != null && _dependencies.Contains(null))
                return true;

            if (_objectsToEnable != null && _objectsToEnable.Contains(null))
                return true;

            if (_objectsToDisable != null && _objectsToDisable.Contains(null))
                return true;

            if (ConditionListHasMissingReference(_completionConditions))
                return true;

            if (ConditionListHasMissingReference(_triggerConditions))
                return true;

            return false;
        }

        private static bool ConditionListHasMissingReference(List<TutorialCondition> conditions)
        {
            if (conditions == null)
                return false;

            foreach (var condition in conditions)
            {
                // A null condition or one with unset references can never match, which would
                // strand the step.
                if (condition == null || condition.HasMissingReferences())
                    return true;
            }

            return false;
        }

        // --- serialized state ---

        [Header("Eligibility")]
        [Tooltip("Steps that must be completed first, referenced directly. Empty means no dependency, " +
                 "which is always satisfied.")]
        [SerializeField] private List<TutorialStep> _dependencies = new List<TutorialStep>();

        [Tooltip("Dungeon setup tags this step applies to. Empty means every dungeon.")]
        [SerializeField] private List<string> _dungeonTags = new List<string>();

        [Header("Trigger")]
        [Tooltip("Any one of these fires the step (OR). Empty means it triggers as soon as it becomes eligible.")]
        [SerializeReference] private List<TutorialCondition> _triggerConditions = new List<TutorialCondition>();

        [Tooltip("Show the common tutorial dialog (skip step / skip all) alongside the presentation. On by " +
                 "default, so every step can be dismissed; turn it off only for a step whose screen must stay " +
                 "clean.")]
        [SerializeField] private bool _showCommonDialog = true;

        [Tooltip("This step's fade-in, in seconds. Only used when the override above is on. " +
                 "0 appears instantly.")]
        [SerializeField] private float _fadeInSeconds = 0.25f;

        [Tooltip("This step's fade-out, in seconds. Only used when the override above is on. " +
                 "0 disappears instantly.")]
        [SerializeField] private float _fadeOutSeconds = 0.20f;

        [Header("Completion")]
        [SerializeReference] private List<TutorialCondition> _completionConditions = new List<TutorialCondition>();

        [Header("Behaviour while active")]
        [Tooltip("Interactions the player keeps during this step. Everything outside this mask is " +
                 "suppressed. NONE suppresses every category.")]
        [SerializeField] private InteractionCategoryEnum _allowedInteractions = InteractionCategoryEnum.ALL;

        [SerializeField] private List<GameObject> _objectsToEnable = new List<GameObject>();

        [SerializeField] private List<GameObject> _objectsToDisable = new List<GameObject>();

        private readonly Dictionary<GameObject, bool> _capturedActiveStates = new Dictionary<GameObject, bool>();
    }
}
