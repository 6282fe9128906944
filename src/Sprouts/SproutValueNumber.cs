using UnityEngine;
using Visual.DamageNumbers;

namespace Sprouts
{
    /// <summary>
    /// Floats a sprout's current value as a damage number over the plant, using the
    /// shared damage number spawner.
    /// </summary>
    public class SproutValueNumber : MonoBehaviour
    {
        [SerializeField] private DamageNumberSpawner _spawner;
        [SerializeField] private bool _showZero;
        [SerializeField] private Color _color = new Color(0.2867f, 1f, 0.2689f, 1f);

        private DamageNumbersPro.DamageNumber _number;
        /// <summary>
        /// int.MinValue marks that no value is shown, so any real value differs from it.
        /// </summary>
        private int _shownValue = int.MinValue;

        /// <summary>
        /// Shows the number, rebuilt only when the value changes.
        /// </summary>
        public void Show(int value)
        {
            // Zero and negative values hide the number unless _showZero is set.
            if (!_showZero && value <= 0) { Hide(); return; }
            if (_number != null && _shownValue == value) return;
            Hide();
            // Hide has already run, so a missing spawner or an inactive object leaves nothing
            // shown.
            if (_spawner == null || !isActiveAndEnabled) return;

            _number = _spawner.SpawnNumber(value.ToString(), transform, Enums.DamageNumberSpawnerId.NONE);
            if (_number != null)
            {
                _number.SetColor(_color);
                // The value is cached only when spawning worked, so a failed spawn is retried on
                // the next call.
                _shownValue = value;
            }
        }

        public void Hide()
        {
            _shownValue = int.MinValue;
            if (_number == null) return;
            // The number is released after fading out, so one that is still fading is no longer
            // tracked.
            _number.FadeOut();
            _number = null;
        }

        private void OnDisable() { Hide(); }
        private void OnDestroy() { Hide(); }
    }
}
