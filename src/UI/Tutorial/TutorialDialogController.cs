using DG.Tweening;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Tutorial
{
    /// <summary>
    /// Live control of a tutorial dialog: shows and hides it with a fade and forwards its skip
    /// buttons to <see cref="TutorialManager"/>.
    /// </summary>
    /// <remarks>
    /// This component must sit on a permanent object, not on the dialog root: it has to survive
    /// the dialog going away.
    /// </remarks>
    public class TutorialDialogController : MonoBehaviour
    {
        [Tooltip("Root of the dialog, authored inactive. This controller must NOT live on it.")]
        [SerializeField] private GameObject _dialogRoot;

        [Tooltip("Terminates the active step as skipped. The step is recorded as completed and other steps may depend on it.")]
        [SerializeField] private Button _skipStepButton;

        [Tooltip("Suspends the whole tutorial system and skips the active step.")]
        [SerializeField] private Button _skipAllButton;

        private CanvasGroup _canvasGroup;
        private Tween _fade;

        private void Awake()
        {
            // Without a root the controller stays inert; Show and Hide return early, and the
            // buttons are never wired.
            if (_dialogRoot == null)
            {
                Debug.LogError($"TUTORIAL DIALOG : No dialog root on {name}", this);
                return;
            }

            if (_skipStepButton != null)
            {
                _skipStepButton.onClick.AddListener(OnSkipStep);
            }

            if (_skipAllButton != null)
            {
                _skipAllButton.onClick.AddListener(OnSkipAll);
            }

            // Forced inactive at start so the dialog stays hidden even if left active in the
            // scene.
            _dialogRoot.SetActive(false);
        }

        private void OnDestroy()
        {
            _fade?.Kill();
        }

        public void Show(float fadeInSeconds)
        {
            if (_dialogRoot == null)
            {
                return;
            }

            // A running fade is killed so its completion cannot hide a dialog that is being shown
            // again.
            _fade?.Kill();
            _fade = null;

            _dialogRoot.SetActive(true);
            var group = ResolveCanvasGroup();
            group.interactable = true;
            group.blocksRaycasts = true;

            if (fadeInSeconds <= 0f)
            {
                group.alpha = 1f;
                return;
            }

            group.alpha = 0f;
            // Unscaled time keeps the fade running while the game is paused.
            _fade = group.DOFade(1f, fadeInSeconds).SetUpdate(true);
        }

        public void Hide(float fadeOutSeconds, bool immediate)
        {
            if (_dialogRoot == null)
            {
                return;
            }

            _fade?.Kill();
            _fade = null;

            var group = ResolveCanvasGroup();

            // Unclickable the moment hiding is requested, so the button that ended the sequence
            // cannot be double-pressed while it fades.
            group.interactable = false;
            group.blocksRaycasts = false;

            // An inactive root cannot be seen fading, so it is hidden at once.
            if (immediate || fadeOutSeconds <= 0f || !_dialogRoot.activeInHierarchy)
            {
                SetHidden(group);
                return;
            }

            _fade = group.DOFade(0f, fadeOutSeconds)
                .SetUpdate(true)
                .OnComplete(() => SetHidden(group));
        }

        public void HideImmediate()
        {
            Hide(0f, true);
        }

        private void SetHidden(CanvasGroup group)
        {
            _fade = null;

            // Leaves the object inactive with full alpha, so the next Show starts from a settled state.
            _dialogRoot.SetActive(false);
            group.alpha = 1f;
        }

        /// <summary>
        /// The group is created on the root when missing, so Show and Hide always have one to fade.
        /// </summary>
        private CanvasGroup ResolveCanvasGroup()
        {
            if (_canvasGroup != null)
            {
                return _canvasGroup;
            }

            _canvasGroup = _dialogRoot.GetComponent<CanvasGroup>();

            if (_canvasGroup == null)
            {
                _canvasGroup = _dialogRoot.AddComponent<CanvasGroup>();
            }

            return _canvasGroup;
        }

        /// <summary>
        /// Does nothing when no tutorial manager exists.
        /// </summary>
        private void OnSkipStep()
        {
            if (TutorialManager.Instance == null)
            {
                return;
            }

            TutorialManager.Instance.SkipCurrentStep();
        }

        private void OnSkipAll()
        {
            if (TutorialManager.Instance == null)
            {
                return;
            }

            TutorialManager.Instance.SkipAllTutorials();
        }
    }
}
