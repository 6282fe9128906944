using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Cards;

using TMPro;

using UI.Hero;

namespace UI.GuildLibrary
{
    /// <summary>
    /// One card as the library shows it, drawn by the game's own card prefab with every handler on
    /// it switched off. A card not owned is greyed out: its images take the not-owned material and
    /// its text is faded.
    /// </summary>
    public class LibraryCardDisplay : MonoBehaviour
    {
        [SerializeField] private CardUI _cardPrefab;
        [SerializeField] private RectTransform _cardArea;
        [SerializeField] private Material _notOwnedMaterial;

        [Tooltip("The scale the card prefab is drawn at inside the area.")]
        [SerializeField] private float _cardScale = 1f;

        [SerializeField, Range(0f, 1f)] private float _notOwnedTextAlpha = 0.6f;

        private readonly List<(Image image, Material original)> _images = new ();
        private readonly List<(TMP_Text text, float alpha)> _texts = new ();

        private CardUI _card;

        public CardDefinition Definition { get; private set; }

        /// <summary>
        /// The area the card sits in: the card area when one is given, and this object's own
        /// transform otherwise.
        /// </summary>
        public RectTransform Area => _cardArea != null ? _cardArea : (RectTransform)transform;

        public float CardScale => _cardScale;

        /// <summary>Shows a card; a null definition hides whatever was shown.</summary>
        public void Show(CardDefinition definition, bool owned = true)
        {
            Definition = definition;

            if (definition == null)
            {
                if (_card != null)
                {
                    _card.gameObject.SetActive(false);
                }

                return;
            }

            // The card prefab is built once and reused by every later Show.
            EnsureCard();

            _card.gameObject.SetActive(true);
            _card.SetupForDisplay(definition);

            SetOwned(owned);
        }

        /// <summary>
        /// Greys the card out - or restores it - without disturbing its layout: the change is a
        /// material and a text fade.
        /// </summary>
        public void SetOwned(bool owned)
        {
            if (_card == null)
            {
                return;
            }

            foreach ((Image image, Material original) in _images)
            {
                if (image != null)
                {
                    // A null original restores the image's default material; with no not-owned
                    // material set, images stay as they are.
                    image.material = owned || _notOwnedMaterial == null ? original : _notOwnedMaterial;
                }
            }

            foreach ((TMP_Text text, float alpha) in _texts)
            {
                if (text != null)
                {
                    // Faded from the alpha each text had when first built, so repeated calls never
                    // compound the fade: 1 with 0.6 gives 0.6 every time.
                    text.alpha = owned ? alpha : alpha * _notOwnedTextAlpha;
                }
            }
        }

        private void EnsureCard()
        {
            if (_card != null)
            {
                return;
            }

            _card = Instantiate(_cardPrefab, Area);

            var cardRect = (RectTransform)_card.transform;
            // Centred in the area whatever anchors and pivot the prefab carries.
            cardRect.pivot = cardRect.anchorMin = cardRect.anchorMax = new Vector2(0.5f, 0.5f);
            cardRect.anchoredPosition = Vector2.zero;
            cardRect.localScale = new Vector3(_cardScale, _cardScale, 1f);

            // The card is display-only: every handler on the prefab is disabled.
            foreach (CardUIHandler handler in _card.GetComponentsInChildren<CardUIHandler>(true))
            {
                handler.enabled = false;
            }

            foreach (Image image in _card.GetComponentsInChildren<Image>(true))
            {
                // A default material is stored as null so restoring it sets none and the image
                // goes back to its default.
                _images.Add((image, image.material == image.defaultMaterial ? null : image.material));
            }

            // Alphas are read before any fading, so they are the card's own values.
            foreach (TMP_Text text in _card.GetComponentsInChildren<TMP_Text>(true))
            {
                _texts.Add((text, text.alpha));
            }
        }
    }
}
