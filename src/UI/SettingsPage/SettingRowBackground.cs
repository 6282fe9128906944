using UnityEngine;
using UnityEngine.UI;

namespace UI.SettingsPage
{
    /// <summary>
    /// The plate a setting row rests on: at its authored alpha normally, and transparent on a
    /// page whose background is set to show through.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class SettingRowBackground : MonoBehaviour
    {
        private Image _image;
        private float _authoredAlpha;

        private void Awake()
        {
            _image = GetComponent<Image>();
            // The authored alpha is captured once, before OnEnable can zero it, so a later enable
            // can restore it.
            _authoredAlpha = _image.color.a;
        }

        private void OnEnable()
        {
            // The page above, inactive ancestors included: the row's page may not have been activated yet.
            var page = GetComponentInParent<Page>(true);
            Color color = _image.color;
            // With no Page above, the authored alpha is kept.
            color.a = page != null && page.TransparentBackground ? 0f : _authoredAlpha;
            _image.color = color;
        }
    }
}
