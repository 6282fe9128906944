/*
 * A tab button that registers with the scene's TabManager singleton and switches between two
 * looks. Selected, it sits at its stored local position with its original image colour and its
 * content active. Disabled, it is darkened, its content is hidden, and it is slid down by a
 * vertical offset. Start stores the original position and colour, registers the tab, then asks the
 * manager which starting state to use. Every public state change is ignored until Start has
 * finished. OnEnable and OnDisable report the group as shown or hidden to the manager, and a
 * selection is reported back through TabManager.SelectTab.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Tabs
{
    public class TabElement : MonoBehaviour
    {
        [SerializeField] private TabGroupDefinition _tabGroup;

        [SerializeField] private Button _button;
        [SerializeField] private float _verticalOffset;
        [SerializeField] private float _slideTime;
        [SerializeField] private Ease _slideEase = Ease.OutQuad;

        [SerializeField] private Image _image;
        [SerializeField, Range(0f, 1f)] private float _darkenAmount = 0.3f;
        [SerializeField] private bool _selectOnStart;

        [SerializeField] private GameObject _tabContent;

        // Identifies this tab across sessions for a persisted tab group.
        [SerializeField] private string _persistentId;

        public TabGroupDefinition TabGroup => _tabGroup;
        public string PersistentId => _persistentId;

        private Vector3 _originalPosition;
        private Color _originalColor;
        private Color _darkenedColor;

        private bool _isInitialized;
        /// <summary>
        /// Starts true so that the instant Disable at the end of Start gets past its
        /// already-disabled guard; Start clears it before calling Select for the same reason in
        /// reverse.
        /// </summary>
        private bool _isSelected = true;

        private void Start()
        {
            if (_tabGroup == null)
            {
                Debug.LogError($"TabElement '{name}' has no TabGroup assigned.");
                return;
            }

            if (TabManager.Instance == null)
            {
                Debug.LogError($"TabElement '{name}' found no TabManager in the scene.");
                return;
            }

            // The position found at Start is the selected position; the disabled position is
            // always computed from it, never from wherever the button currently sits.
            _originalPosition = _button.transform.localPosition;
            _originalColor = _image.color;

            // Scales RGB and keeps alpha: with _darkenAmount 0.3 the factor is 0.7, so a colour of
            // (1, 0.5, 0, 1) becomes (0.7, 0.35, 0, 1).
            float factor = 1f - _darkenAmount;
            _darkenedColor = new Color(_originalColor.r * factor, _originalColor.g * factor, _originalColor.b * factor, _originalColor.a);

            TabManager.Instance.RegisterTab(this, _selectOnStart);
            _isInitialized = true;

            // Starting visual state: the tab to show is selected, every other tab is disabled instantly.
            if (TabManager.Instance.ShouldSelectOnStart(this, _selectOnStart))
            {
                // Clears the flag so ApplySelection does not return early on its already-selected
                // guard.
                _isSelected = false;
                Select();
            }
            else
            {
                Disable(instant: true);
            }

            TabManager.Instance.NotifyGroupShown(_tabGroup);
        }

        private void OnEnable()
        {
            // Not gated on _isInitialized, so this also runs on the very first enable, before
            // Start has registered the tab.
            if (_tabGroup == null || TabManager.Instance == null)
            {
                return;
            }

            TabManager.Instance.NotifyGroupShown(_tabGroup);
        }

        private void OnDisable()
        {
            // A tab whose Start bailed out never registered, so it reports nothing when hidden.
            if (!_isInitialized || TabManager.Instance == null)
            {
                return;
            }

            TabManager.Instance.NotifyGroupHidden(_tabGroup);
        }

        public void SelectAsClick()
        {
            if (!_isInitialized)
            {
                return;
            }

            // Invokes the button's onClick, so every listener wired to the button runs, not only
            // this tab's own selection.
            _button.onClick.Invoke();
        }

        public void Select()
        {
            ApplySelection(false);
        }

        public void SelectInstant()
        {
            ApplySelection(true);
        }

        private void ApplySelection(bool instant)
        {
            if (!_isInitialized)
            {
                return;
            }

            // Selecting an already selected tab does nothing, so it neither restarts the slide nor
            // notifies the manager again.
            if (_isSelected)
            {
                return;
            }

            _isSelected = true;

            MoveButtonToY(_originalPosition.y, instant);
            _image.color = _originalColor;

            // Moving to last sibling makes this tab draw above overlapping sibling tabs.
            transform.SetAsLastSibling();

            if (_tabContent != null)
            {
                _tabContent.SetActive(true);
            }

            // The manager is told only after the local visuals and content have switched.
            TabManager.Instance.SelectTab(this);
        }

        public void Disable(bool instant = false)
        {
            if (!_isInitialized)
            {
                return;
            }

            if (!_isSelected)
            {
                return;
            }

            _isSelected = false;

            _image.color = _darkenedColor;

            if (_tabContent != null)
            {
                _tabContent.SetActive(false);
            }

            // The disabled height is the original height minus the offset; for example, an
            // original y of 0 and an offset of 20 give -20.
            MoveButtonToY(_originalPosition.y - _verticalOffset, instant);
        }

        private void MoveButtonToY(float targetY, bool instant)
        {
            if (!instant)
            {
                // Slides over _slideTime seconds with _slideEase, leaving x and z untouched.
                _button.transform.DOLocalMoveY(targetY, _slideTime).SetEase(_slideEase);
                return;
            }

            // Kills tweens targeting the transform first, so a slide still in progress cannot move
            // the button after it has been placed.
            DOTween.Kill(_button.transform);
            Vector3 position = _button.transform.localPosition;
            _button.transform.localPosition = new Vector3(position.x, targetY, position.z);
        }
    }
}
