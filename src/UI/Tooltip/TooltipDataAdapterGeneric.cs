using UnityEngine;

namespace UI.Tooltip
{
    public class TooltipDataAdapterGeneric : TooltipDataAdapter
    {
        [SerializeField]
        private string _tooltipName;

        [SerializeField]
        private string _tooltipText;

        [SerializeField]
        private bool _useLocalization;

        // Runtime hook for controllers that build their tooltip texts instead of authoring them in the
        // inspector.
        public void SetText(string tooltipName, string tooltipText)
        {
            _tooltipName = tooltipName;
            _tooltipText = tooltipText;
            Refresh();
        }

        // Runtime hooks for setting the name or text alone; with _useLocalization they are keys.
        public void SetTooltipName(string tooltipName)
        {
            _tooltipName = tooltipName;
            Refresh();
        }

        public void SetTooltipText(string tooltipText)
        {
            _tooltipText = tooltipText;
            Refresh();
        }
        
        public override void Refresh()
        {
            // The generic adapter is always valid, even when both texts are empty or null.
            _isDataValid = true;
            if (_useLocalization)
            {
                TooltipName = Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_tooltipName);
                TooltipText = Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_tooltipText);
            }
            else
            {
                TooltipName = _tooltipName;
                TooltipText = _tooltipText;
            }
        }
    }
}
