/*
 * Drives one card slot in the targeted grid. Show draws the card greyed when not owned, shows the
 * study button only for unowned cards and enables both buttons only when the card is unowned and
 * can be asked about. Both buttons lead to Click, which passes the card to the owner's click
 * handler. Hover on the card button comes through a relay and is forwarded, with a sound, to
 * handlers the owner sets.
 */
using System;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

using Cards;
using Sound;

namespace UI.GuildLibrary
{
    /// <summary>
    /// One slot of the targeted-cards grid: the card, greyed out while it is not owned, with the
    /// study button under it for a card not yet owned.
    /// </summary>
    public class LibraryCardSlotController : MonoBehaviour
    {
        [SerializeField] private LibraryCardDisplay _display;

        /// <summary>
        /// Card and study button share the same Click, so either one starts the study.
        /// </summary>
        [SerializeField] private Button _cardButton;

        [Tooltip("Kept hidden: an owned card shows nothing under it.")]
        [SerializeField] private GameObject _ownedMark;

        [SerializeField] private Button _studyButton;
        [SerializeField] private TMP_Text _studyLabel;

        [Tooltip("Kept hidden: a card the vault cannot pay for is still studied through its question, which shows what is missing.")]
        [SerializeField] private GameObject _cannotPayMark;

        [Tooltip("Played when the pointer enters the card - the hover that shows it zoomed.")]
        [SerializeField] private SoundCue _hoverCue;

        public CardDefinition Card => _card;
        public LibraryCardDisplay Display => _display;

        private CardDefinition _card;
        private bool _owned;

        /// <summary>
        /// Handlers supplied by the owning grid; an unset one is skipped.
        /// </summary>
        private Action<CardDefinition> _onClicked;
        private Action<LibraryCardSlotController> _onHoverEnter;
        private Action<LibraryCardSlotController> _onHoverExit;

        private void Awake()
        {
            _cardButton.onClick.AddListener(Click);
            _studyButton.onClick.AddListener(Click);

            // An existing relay on the button is reused; otherwise one is added, so the prefab
            // need not carry it.
            var relay = _cardButton.GetComponent<LibraryCardHoverRelay>();

            if (relay == null)
            {
                relay = _cardButton.gameObject.AddComponent<LibraryCardHoverRelay>();
            }

            relay.OnEnter += () =>
            {
                // The hover cue plays even when no enter handler is set.
                SoundPlayer.Play(_hoverCue, this);
                _onHoverEnter?.Invoke(this);
            };
            // Also fires when the card button is disabled while hovered, as the relay raises its
            // exit then.
            relay.OnExit += () => _onHoverExit?.Invoke(this);
        }

        public void SetClickHandler(Action<CardDefinition> onClicked)
        {
            _onClicked = onClicked;
        }

        public void SetHoverHandlers(Action<LibraryCardSlotController> onEnter, Action<LibraryCardSlotController> onExit)
        {
            _onHoverEnter = onEnter;
            _onHoverExit = onExit;
        }

        public void Show(CardDefinition card, bool owned, string studyLabel, bool canAsk)
        {
            _card = card;
            _owned = owned;

            _display.Show(card, owned);

            if (_ownedMark != null)
            {
                // Both marks are kept hidden on every Show, whatever the ownership.
                _ownedMark.SetActive(false);
            }

            // Only unowned cards get a study button.
            _studyButton.gameObject.SetActive(!owned);

            if (_studyLabel != null)
            {
                _studyLabel.text = studyLabel;
            }

            if (_cannotPayMark != null)
            {
                _cannotPayMark.SetActive(false);
            }

            // Example: unowned with canAsk false shows the study button but leaves it and the card
            // unclickable.
            _studyButton.interactable = !owned && canAsk;
            _cardButton.interactable = !owned && canAsk;
        }

        private void Click()
        {
            // Owned cards never reach the click handler, even if Click is invoked regardless of
            // the buttons' state.
            if (!_owned)
            {
                _onClicked?.Invoke(_card);
            }
        }
    }
}
