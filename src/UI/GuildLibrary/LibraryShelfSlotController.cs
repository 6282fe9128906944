/*
 * Draws one shelf of the list: its name, its icon, and either the hero's progress on it or, while
 * it is locked, its unlock conditions, together with lock, selection and hover marks. The list
 * sets the click handler on a new instance and then calls Show. Show stores the shelf and its
 * unlocked state, which clicks and hovers read later. A locked shelf gets a non-interactable
 * button, and its click is also ignored in code.
 */
using Cards.Shelves;
using Enums;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.GuildLibrary
{
    /// <summary>
    /// One of the shelves offered in the list. It holds the shelf's frame, name and
    /// progress for the crafter: a locked shelf shows its conditions
    /// instead of its progress.
    /// </summary>
    public class LibraryShelfSlotController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Button _button;
        [SerializeField] private Image _iconImage;
        [SerializeField] private TMP_Text _nameText;
        [SerializeField] private TMP_Text _detailText;
        [SerializeField] private GameObject _lockIcon;

        [Tooltip("The component that marks the selected shelf: enabled on the selected one, disabled on the others. Left empty, selecting a shelf shows nothing.")]
        [SerializeField] private Behaviour _selectedEffect;

        [SerializeField] private GameObject _lockedFrame;

        [Tooltip("The component shown while the pointer is over an unlocked shelf (the frame's UIEffect), as the card slots do.")]
        [SerializeField] private Behaviour _hoverEffect;

        private LibraryShelfDefinition _shelf;
        /// <summary>
        /// The unlocked state as of the last Show; it changes only when Show is called again.
        /// </summary>
        private bool _unlocked;
        private System.Action<LibraryShelfDefinition> _onClicked;

        private void Awake()
        {
            // Forwards the click only if the last Show found the shelf unlocked, on top of the
            // button being non-interactable.
            _button.onClick.AddListener(() =>
            {
                if (_unlocked)
                {
                    _onClicked?.Invoke(_shelf);
                }
            });
        }

        /// <summary>
        /// A pointer exit may not arrive while the object is disabled, so the hover mark is cleared
        /// here to keep it from showing when the object comes back.
        /// </summary>
        private void OnDisable()
        {
            SetHover(false);
        }

        public void SetClickHandler(System.Action<LibraryShelfDefinition> onClicked)
        {
            _onClicked = onClicked;
        }

        /// <summary>Shows the given shelf, from the point of view of the given hero.</summary>
        public void Show(LibraryShelfDefinition shelf, HeroId heroId, bool selected)
        {
            _shelf = shelf;
            _unlocked = LibraryShelves.IsUnlocked(shelf.Id);

            _nameText.text = LibraryTexts.ShelfName(shelf);
            if (_unlocked)
            {
                _detailText.text = LibraryTexts.Progress(shelf, heroId);
            }
            else
            {
                // One unlock condition per line; a shelf with no conditions gets an empty text.
                _detailText.text = System.String.Join("\n", LibraryTexts.ConditionLines(shelf));
            }

            if (_iconImage != null)
            {
                _iconImage.sprite = shelf.Icon;
                // The sprite is always assigned, but it is hidden on a locked shelf or when the
                // shelf has no icon.
                _iconImage.enabled = _unlocked && shelf.Icon != null;
            }

            SetActive(_lockIcon, !_unlocked);
            SetActive(_lockedFrame, !_unlocked);
            if (_selectedEffect != null)
            {
                // A locked shelf passed in as the selected one still shows no selection mark.
                _selectedEffect.enabled = _unlocked && selected;
            }

            _button.interactable = _unlocked;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Locked shelves get no hover mark, while exit always clears it.
            if (_unlocked)
            {
                SetHover(true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            SetHover(false);
        }

        private void SetHover(bool hovered)
        {
            if (_hoverEffect != null)
            {
                _hoverEffect.enabled = hovered;
            }
        }

        private static void SetActive(GameObject target, bool active)
        {
            if (target != null)
            {
                target.SetActive(active);
            }
        }
    }
}
