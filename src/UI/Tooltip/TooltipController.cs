using System;
using UI.Positioning;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Tooltip
{
    public class TooltipController : MonoBehaviour
    {
        // The trigger that currently holds this shared panel.
        private TooltipTrigger _owner;
        public TooltipTrigger Owner => _owner;

        // Raised when ownership moves to another trigger, or with null when the panel is hidden.
        public event Action<TooltipTrigger> OnOwnerChanged;

        [SerializeField]
        private TMP_Text _tooltipName;

        [SerializeField]
        private TMP_Text _tooltipText;

        [SerializeField]
        private Image _illustrationImage;

        [SerializeField]
        private TMP_Text _familyText;

        // Logs when the panel hides itself because its owner went away.
        [SerializeField]
        private bool _debugWatchdog;

        // Shows the tooltip: data, visibility, layout rebuild and positioning.
        public void Show(TooltipTrigger owner, TooltipDataAdapter dataAdapter, UIPositioning positioning)
        {
            // Ownership is taken before anything else, so a Deactivate from the previous owner
            // during this call becomes a no-op.
            var previousOwner = _owner;
            _owner = owner;
            EnsureRaycastTransparent();
            SetData(dataAdapter);
            // The panel is activated before the layout rebuild, because a rebuild on an inactive
            // object gives stale sizes.
            gameObject.SetActive(true);

            if (transform is RectTransform rectTransform)
            {
                // before positioning: Refresh reads corners and sizes from the panel
                LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
            }

            positioning.Refresh(transform);
            SetPosition(positioning.X, positioning.Y);

            // Re-showing for the same owner, for example after a data refresh, raises no event.
            if (previousOwner != owner)
            {
                OnOwnerChanged?.Invoke(owner);
            }
        }

        // The panel must never block raycasts to what lies beneath it.
        private void EnsureRaycastTransparent()
        {
            // The CanvasGroup is added on first show if the prefab lacks one.
            if (!TryGetComponent(out CanvasGroup canvasGroup))
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;
        }

        public virtual void SetData(TooltipDataAdapter dataAdapter)
        {
            _tooltipName.text = dataAdapter.TooltipName;
            _tooltipText.text = dataAdapter.TooltipText;
            SetIllustration(dataAdapter);
            SetFamily(dataAdapter);
        }

        // _familyText is an optional colored label; empty text hides it.
        private void SetFamily(TooltipDataAdapter dataAdapter)
        {
            if (_familyText == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(dataAdapter.TooltipFamily))
            {
                _familyText.text = string.Empty;
                _familyText.gameObject.SetActive(false);
            }
            else
            {
                _familyText.text = dataAdapter.TooltipFamily;
                _familyText.color = dataAdapter.TooltipFamilyColor;
                _familyText.gameObject.SetActive(true);
            }
        }

        private void SetIllustration(TooltipDataAdapter dataAdapter)
        {
            if (_illustrationImage == null)
            {
                return;
            }

            if (dataAdapter.TooltipIllustration == null)
            {
                _illustrationImage.enabled = false;
                _illustrationImage.gameObject.SetActive(false);
            }
            else
            {
                _illustrationImage.sprite = dataAdapter.TooltipIllustration;
                _illustrationImage.enabled = true;
                _illustrationImage.gameObject.SetActive(true);
            }
        }

        public virtual void SetPosition(int x, int y)
        {
            transform.localPosition = new Vector3(x, y, transform.localPosition.z);
        }

        // Hides only if requester still holds the panel — if another trigger has already reclaimed it,
        // this is a no-op so the new owner's tooltip stays up.
        public void Deactivate(TooltipTrigger requester)
        {
            if (_owner != requester)
            {
                return;
            }

            Hide();
        }

        // Unconditional; Deactivate is the requester-aware variant.
        public void Hide()
        {
            // OnOwnerChanged(null) fires only when an owner was actually released, so repeated
            // hides stay silent.
            var hadOwner = !ReferenceEquals(_owner, null);
            _owner = null;
            gameObject.SetActive(false);

            if (hadOwner)
            {
                OnOwnerChanged?.Invoke(null);
            }
        }

        // Guard against a tooltip stuck on screen after its owner went away.
        private void Update()
        {
            // An owner that was destroyed, disabled or deactivated without calling Deactivate
            // hides the panel on the next frame.
            if (_owner != null && _owner.isActiveAndEnabled)
            {
                return;
            }

            if (_debugWatchdog)
            {
                Debug.LogWarning("TooltipController '" + name + "' hid itself: its owner went away without hiding it.", this);
            }

            Hide();
        }
    }
}
