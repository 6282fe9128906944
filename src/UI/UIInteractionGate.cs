using Events;
using Enums;
using Interaction;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Binds one panel's hover to an <see cref="InteractionLayer"/> category and
    /// drives the panel's slide from that decision.
    /// </summary>
    /// <remarks>
    /// The panel's EventTrigger entries call this component's Activate and Deactivate
    /// rather than the <see cref="UIOffsetSlider"/>'s, so hover does not reach the
    /// slider while the category is suppressed, and an open panel closes once its
    /// category becomes suppressed.
    /// </remarks>
    public class UIInteractionGate : MonoBehaviour
    {
        [Tooltip("The category this panel belongs to. Suppressing it through InteractionLayer stops the panel responding to hover.")]
        [SerializeField] private InteractionCategoryEnum _category;

        [Tooltip("The slider this gate forwards to. The scene's EventTrigger entries should call this component's Activate/Deactivate, not the slider's.")]
        [SerializeField] private UIOffsetSlider _slider;

        [Tooltip("Raise UiPanelOpenedEvent when the panel is allowed to open. Off for a panel nothing needs to listen for.")]
        [SerializeField] private bool _raisePanelOpenedEvent = true;

        private bool _activated;

        public InteractionCategoryEnum Category => _category;

        public void SetCategory(InteractionCategoryEnum category)
        {
            _category = category;
        }

        public void SetSlider(UIOffsetSlider slider)
        {
            _slider = slider;
        }

        private void OnEnable()
        {
            InteractionLayer.OnSuppressionChanged += OnSuppressionChanged;
        }

        private void OnDisable()
        {
            InteractionLayer.OnSuppressionChanged -= OnSuppressionChanged;
            // Reset on disable so a panel that was open does not count as open when re-enabled,
            // matching the slider snapping back.
            _activated = false;
        }

        /// <summary>
        /// Opening is refused while the category is suppressed; repeated enters are ignored so the
        /// slider count rises once per open.
        /// </summary>
        public void Activate()
        {
            if (_slider == null || _activated)
            {
                return;
            }

            if (InteractionLayer.IsSuppressed(_category))
            {
                return;
            }

            _activated = true;
            _slider.Activate();

            if (_raisePanelOpenedEvent)
            {
                GameEventDispatcher.InvokeOnUiPanelOpened(new UiPanelOpenedEvent(_category));
            }
        }

        public void Deactivate()
        {
            // Deactivate without a matching Activate does nothing, keeping the slider count
            // balanced.
            if (_slider == null || !_activated)
            {
                return;
            }

            _activated = false;
            _slider.Deactivate();
        }

        /// <summary>
        /// Only closes an open panel when its own category becomes suppressed; lifting suppression
        /// does not reopen it.
        /// </summary>
        private void OnSuppressionChanged(InteractionCategoryEnum suppressed)
        {
            if (!_activated)
            {
                return;
            }

            if (!InteractionLayer.IsSuppressed(_category))
            {
                return;
            }

            Deactivate();
        }
    }
}
