using System;
using Enums;
using UnityEngine;
using UnityEngine.UI;

namespace UI.GuildLibrary
{
    /// <summary>
    /// One hero avatar of the library's hero list: the avatar as the button's image, and the selected hero shown by
    /// the frame behind it (its UIEffect), not by recoloring the avatar.
    /// </summary>
    public class LibraryHeroButtonController : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private Image _avatarImage;

        [Tooltip("The component that marks the selected hero (the frame's UIEffect): enabled on the selected one, disabled on the others.")]
        [SerializeField] private Behaviour _selectedEffect;

        public HeroId HeroId { get; private set; }

        private Action<HeroId> _onClicked;

        private void Awake()
        {
            // The lambda reads HeroId and _onClicked at click time, so calling Setup again rebinds
            // the button without adding listeners.
            _button.onClick.AddListener(() => _onClicked?.Invoke(HeroId));
        }

        public void Setup(HeroId heroId, Sprite avatar, Action<HeroId> onClicked)
        {
            HeroId = heroId;
            _onClicked = onClicked;

            if (_avatarImage != null)
            {
                _avatarImage.sprite = avatar;
                // The image is hidden when there is no sprite, so a blank white tile is not drawn.
                _avatarImage.enabled = avatar != null;
            }
        }

        /// <param name="selected">Whether this is the selected hero.</param>
        public void SetSelected(bool selected)
        {
            if (_selectedEffect != null)
            {
                // With no effect assigned, the selected state is not shown on this button.
                _selectedEffect.enabled = selected;
            }
        }
    }
}
