using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Settings
{
    /// <summary>
    /// Scales a canvas by dividing its CanvasScaler's reference resolution rather than scaling its
    /// transform.
    ///
    /// Reactive, not per-frame: applied through ApplyToAll when the value changes, and once per target
    /// as it becomes enabled.
    /// </summary>
    [RequireComponent(typeof(CanvasScaler))]
    public class CanvasScaleTarget : MonoBehaviour
    {
        /// <summary>
        /// Matches the "1" choice below and the fallback in Parse.
        /// </summary>
        public const string DefaultScale = "1";

        /// <summary>
        /// Shared across all canvases; enabled targets register here so ApplyToAll reaches only
        /// live ones.
        /// </summary>
        private static readonly List<CanvasScaleTarget> _active = new List<CanvasScaleTarget>();

        private CanvasScaler _scaler;
        private Vector2 _authoredReferenceResolution;
        private bool _recorded;

        public static readonly IReadOnlyList<SettingChoice> ScaleChoices = new[]
        {
            new SettingChoice("0.9", text: "90%"),
            new SettingChoice("1", text: "100%"),
            new SettingChoice("1.1", text: "110%"),
            new SettingChoice("1.25", text: "125%"),
        };

        private void Awake()
        {
            Record();
        }

        private void OnEnable()
        {
            _active.Add(this);
            // A canvas enabled after a change still picks up the current scale.
            ApplyScale(CurrentScale());
        }

        private void OnDisable()
        {
            _active.Remove(this);
        }

        public static void ApplyToAll(string value)
        {
            float scale = Parse(value);
            foreach (var target in _active) target.ApplyScale(scale);
        }

        // The authored reference resolution is recorded once, so repeated scaling never compounds.
        private void Record()
        {
            if (_recorded) return;

            _scaler = GetComponent<CanvasScaler>();
            _authoredReferenceResolution = _scaler.referenceResolution;
            _recorded = true;
        }

        /// <summary>
        /// Record is repeated here because OnEnable can run before Awake finishes on some paths
        /// only if Awake was skipped; it returns at once when already recorded.
        /// </summary>
        private void ApplyScale(float scale)
        {
            Record();

            // Only canvases that scale with screen size use a reference resolution.
            if (_scaler.uiScaleMode != CanvasScaler.ScaleMode.ScaleWithScreenSize) return;

            // A smaller reference resolution makes the UI larger: 1920x1080 at 1.25 becomes
            // 1536x864. The 0.1 floor bounds the division.
            _scaler.referenceResolution = _authoredReferenceResolution / Mathf.Max(scale, 0.1f);
        }

        private static float CurrentScale()
        {
            return Parse(SettingsService.Get("video.ui_scale"));
        }

        private static float Parse(string value)
        {
            // Invariant culture, so "1.25" parses the same under locales using a decimal comma;
            // anything unparsable or non-positive means 1.
            return float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float scale) && scale > 0f
                ? scale
                : 1f;
        }
    }
}
