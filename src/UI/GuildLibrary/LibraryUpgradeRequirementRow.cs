using TMPro;
using UnityEngine;

namespace UI.GuildLibrary
{
    // One requirement of the next level, as the upgrade page shows it: its description, with a padlock
    // while it is not met.
    public class LibraryUpgradeRequirementRow : MonoBehaviour
    {
        [SerializeField] private TMP_Text _text;
        [SerializeField] private GameObject _lockIcon;

        [Tooltip("Optional: shown instead of the padlock once the requirement holds.")]
        [SerializeField] private GameObject _metIcon;

        [SerializeField] private Color _notMetColor = new Color(0.75f, 0.25f, 0.2f, 1f);

        private Color _metColor;
        private bool _colorRead;

        public void Show(string description, bool met)
        {
            if (_text != null)
            {
                // Read only on the first call: afterwards the text colour has been overwritten,
                // and reading it again would take the not-met colour as the met one.
                if (!_colorRead)
                {
                    // The prefab's own text color is used for a met requirement.
                    _metColor = _text.color;
                    _colorRead = true;
                }
                _text.text = description;
                _text.color = met ? _metColor : _notMetColor;
            }

            if (_lockIcon != null)
            {
                // Without a met icon, a met requirement shows no icon at all.
                _lockIcon.SetActive(!met);
            }
            if (_metIcon != null)
            {
                _metIcon.SetActive(met);
            }
        }
    }
}
