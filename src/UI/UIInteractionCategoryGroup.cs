using Enums;
using Interaction;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Suppresses every interactive control under the rooted object while its
    /// category is suppressed.
    /// </summary>
    /// <remarks>
    /// Wraps <c>CanvasGroup.interactable</c>, which covers every uGUI selectable
    /// beneath the object without having to find each one. It is not a replacement
    /// for controllers that hide their own visuals.
    ///
    /// The CanvasGroup is required, so attaching this script attaches one.
    /// </remarks>
    [RequireComponent(typeof(CanvasGroup))]
    public class UIInteractionCategoryGroup : MonoBehaviour
    {
        [Tooltip("The category these controls belong to. Suppressing it through InteractionLayer makes every control beneath this object non-interactable.")]
        [SerializeField] private InteractionCategoryEnum _category;

        private CanvasGroup _canvasGroup;

        public InteractionCategoryEnum Category => _category;

        public void SetCategory(InteractionCategoryEnum category)
        {
            _category = category;
            Apply();
        }

        private void Awake()
        {
            // RequireComponent guarantees the group exists here, so the null check in Apply only
            // covers calls before Awake.
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        private void OnEnable()
        {
            InteractionLayer.OnSuppressionChanged += OnSuppressionChanged;
            // Applied on enable because suppression changes while disabled are not heard.
            Apply();
        }

        private void OnDisable()
        {
            InteractionLayer.OnSuppressionChanged -= OnSuppressionChanged;
        }

        /// <summary>
        /// Every change re-reads the state for this category, whichever category changed.
        /// </summary>
        private void OnSuppressionChanged(InteractionCategoryEnum suppressed)
        {
            Apply();
        }

        private void Apply()
        {
            if (_canvasGroup == null)
            {
                return;
            }

            // Only interactable is touched; visibility and raycast blocking stay with other
            // controllers.
            _canvasGroup.interactable = !InteractionLayer.IsSuppressed(_category);
        }
    }
}
