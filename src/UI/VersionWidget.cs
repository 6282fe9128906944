/*
 * Each time it is enabled, writes the localized label, a space and Application.version into the
 * text.
 */
using Managers;
using TMPro;
using UnityEngine;

namespace UI
{
    public class VersionWidget : MonoBehaviour
    {
        [SerializeField] private string _versionLocalizationLabel;
        [SerializeField] private TMP_Text _versionText;

        private void OnEnable()
        {
            _versionText.text = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_versionLocalizationLabel) + " " + Application.version;
        }
    }
}
