using UnityEngine;

namespace UI.Tooltip
{
    public abstract class TooltipDataAdapter : MonoBehaviour
    {
        public string TooltipName { get; protected set; }

        public string TooltipText { get; protected set; }

        public Sprite TooltipIllustration { get; protected set; }

        // Whether the tooltip has something to show.
        protected bool _isDataValid;

        // Optional colored label shown by TooltipController; empty hides it.
        public string TooltipFamily { get; protected set; }

        /// <summary>
        /// Defaults to white; only adapters that set a family are expected to change it.
        /// </summary>
        public Color TooltipFamilyColor { get; protected set; } = Color.white;

        public abstract void Refresh();

        public bool IsDataValid()
        {
            return _isDataValid;
        }
    }
}
