using UnityEngine;

namespace Settings
{
    /// <summary>
    /// All tuning parameters of the settings service.
    /// </summary>
    [CreateAssetMenu(menuName = "NordetraAssets/Settings Config")]
    public class SettingsConfig : ScriptableObject
    {
        /// <summary>Speed factor of the Normal preset. Every scaled wait is
        /// divided by it, so 1 is the authored timing.</summary>
        public float NormalSpeedFactor => _normalSpeedFactor;
        /// <summary>Speed factor of the Fast preset.</summary>
        public float FastSpeedFactor => _fastSpeedFactor;
        /// <summary>Speed factor of the Very fast preset.</summary>
        public float VeryFastSpeedFactor => _veryFastSpeedFactor;

        /// <summary>Values of the two wall bar colour options.</summary>
        public WallBarPalette WallBarPalette => _wallBarPalette;
        /// <summary>FAQ address of the account tab; empty keeps the link
        /// absent.</summary>
        public string FaqUrl => _faqUrl;
        /// <summary>Bug report address of the account tab; empty keeps the
        /// link absent.</summary>
        public string BugReportUrl => _bugReportUrl;

        /// <summary>
        /// The Min of 0.1 keeps every factor above zero, so dividing a wait by it never divides by
        /// zero or flips its sign. For example, a 2 second wait at factor 2 lasts 1 second.
        /// </summary>
        [Header("Animation speed")]
        [Tooltip("Speed factor of the Normal preset. Every scaled wait is divided by it, so 1 is the authored timing.")]
        [SerializeField, Min(0.1f)] private float _normalSpeedFactor = 1f;
        [Tooltip("Speed factor of the Fast preset.")]
        [SerializeField, Min(0.1f)] private float _fastSpeedFactor = 1.5f;
        [Tooltip("Speed factor of the Very fast preset.")]
        [SerializeField, Min(0.1f)] private float _veryFastSpeedFactor = 2f;

        /// <summary>
        /// Read through WallBarPalette; this class only holds the reference.
        /// </summary>
        [Header("Wall bars")]
        [Tooltip("The presets of the two wall bar colour options. None leaves the walls with their authored materials.")]
        [SerializeField] private WallBarPalette _wallBarPalette;

        /// <summary>
        /// Both addresses are returned as entered; nothing here checks the scheme or the form.
        /// </summary>
        [Header("Account tab links")]
        [Tooltip("Absolute http or https address of the FAQ. Empty hides the link.")]
        [SerializeField] private string _faqUrl;
        [Tooltip("Absolute http or https address where a bug is reported. Empty hides the link.")]
        [SerializeField] private string _bugReportUrl;
    }
}
