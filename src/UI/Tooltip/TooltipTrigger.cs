/*
 * Shows a tooltip for a UI element after the pointer has rested on it for
 * TooltipManager.HoverDelay. Entering starts a delay coroutine. When the delay ends, the trigger
 * checks suppression and dismissal, refreshes its data adapter, and hands the adapter and
 * positioning to the controller for its tooltip type. Leaving, disabling, dismissing or refreshing
 * stops any pending coroutine and deactivates the controller for this trigger. _enableOnHover is
 * switched on only while the pointer is inside.
 */
using System.Collections;
using UI.Positioning;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Tooltip
{
    public class TooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private TooltipType _tooltipType;
        [SerializeField] private TooltipDataAdapter _tooltipDataAdapter;
        [SerializeField] private UIPositioning _tooltipPositioning;
        [SerializeField] private Behaviour _enableOnHover;

        private TooltipController _tooltipController;

        private Coroutine _hoverCoroutine;
        private bool _isPointerInside;
        private bool _dismissedUntilExit;

        /// <summary>
        /// Looked up lazily on first use and cached; a null result is looked up again on the next
        /// access.
        /// </summary>
        private TooltipController TooltipController
        {
            get
            {
                if (_tooltipController == null)
                {
                    _tooltipController = TooltipManager.GetTooltipController(_tooltipType);
                }

                return _tooltipController;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            BeginHover();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            EndHover();
        }

        public void BeginHover()
        {
            _isPointerInside = true;
            _hoverCoroutine = StartCoroutine(ShowAfterDelay());

            if (_enableOnHover != null)
            {
                _enableOnHover.enabled = true;
            }
        }

        public void EndHover()
        {
            HideTooltip();
        }


        // Swallows this hover until the pointer leaves, and unlike HideTooltip also while it still sits on the trigger.
        public void DismissUntilExit()
        {
            // Only a trigger the pointer has entered can be dismissed.
            if (!_isPointerInside)
            {
                return;
            }

            _dismissedUntilExit = true;
            StopPendingShow();

            // Uses the cached field rather than the property, so a trigger that has never shown a
            // tooltip does no controller lookup here.
            if (_tooltipController != null)
            {
                _tooltipController.Deactivate(this);
            }
        }

        public void RefreshContent()
        {
            StopPendingShow();

            if (_tooltipController != null)
            {
                _tooltipController.Deactivate(this);
            }

            // A new delay starts only if the pointer is still inside, the hover was not dismissed,
            // and the component is active, since a coroutine cannot start on an inactive object.
            if (_isPointerInside && !_dismissedUntilExit && isActiveAndEnabled)
            {
                _hoverCoroutine = StartCoroutine(ShowAfterDelay());
            }
        }

        /// <summary>
        /// Disabling counts as an exit: hover and dismissal state are cleared and any open tooltip
        /// is deactivated.
        /// </summary>
        private void OnDisable()
        {
            HideTooltip();
        }


        public void SetTooltipDataAdapter(TooltipDataAdapter tooltipDataAdapter)
        {
            _tooltipDataAdapter = tooltipDataAdapter;
        }

        public void SetTooltipPositioning(UIPositioning tooltipPositioning)
        {
            _tooltipPositioning = tooltipPositioning;
        }

        private void HideTooltip()
        {
            _isPointerInside = false;
            // Leaving clears the dismissal, so the next entry can show a tooltip again.
            _dismissedUntilExit = false;
            StopPendingShow();

            if (_tooltipController != null)
            {
                _tooltipController.Deactivate(this);
            }

            if (_enableOnHover != null)
            {
                _enableOnHover.enabled = false;
            }
        }

        private void StopPendingShow()
        {
            if (_hoverCoroutine == null)
            {
                return;
            }

            StopCoroutine(_hoverCoroutine);
            _hoverCoroutine = null;
        }

        private IEnumerator ShowAfterDelay()
        {
            // The delay is read when the wait begins, so a later change to it does not affect a
            // wait already running.
            yield return new WaitForSeconds(TooltipManager.HoverDelay);

            // Cleared before the checks, so StopPendingShow will not later try to stop this
            // finished coroutine.
            _hoverCoroutine = null;

            // Checked after the wait, so a suppression or dismissal that arrives during the delay
            // still blocks the show.
            if (TooltipManager.TooltipsSuppressed || _dismissedUntilExit)
            {
                yield break;
            }

            if (_tooltipDataAdapter == null || _tooltipPositioning == null)
            {
                Debug.LogWarning($"TooltipTrigger on '{name}' has no data adapter or positioning assigned.", this);
                yield break;
            }

            // The tooltip data is refreshed at the moment it is shown.
            _tooltipDataAdapter.Refresh();

            // Invalid data, such as an empty slot, ends the show without any tooltip.
            if (!_tooltipDataAdapter.IsDataValid())
            {
                yield break;
            }

            TooltipController tooltipController = TooltipController;
            if (tooltipController == null)
            {
                yield break;
            }

            tooltipController.Show(this, _tooltipDataAdapter, _tooltipPositioning);
        }
    }
}
