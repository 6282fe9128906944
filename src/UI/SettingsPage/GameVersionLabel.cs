using TMPro;
using UnityEngine;

namespace UI.SettingsPage
{
    public class GameVersionLabel : MonoBehaviour
    {
        [SerializeField] private TMP_Text _text;

        /// <summary>
        /// Application.version is the build's version string, set in the player settings.
        /// </summary>
        private void OnEnable()
        {
            // Refreshed each time the label is shown.
            if (_text != null) _text.text = Application.version;
        }
    }
}
