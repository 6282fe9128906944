/*
 * Displays one recipe as a clickable entry and passes that recipe to the callback given in Setup
 * when its button is clicked. Setup fills the icon, background and quality-coloured name from the
 * recipe's outcome; pointer enter and exit toggle an optional highlight object.
 */
using System;
using Guild.Alchemy;
using Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Guild
{
    /// <summary>
    /// One selectable recipe entry: outcome icon, name and a hover highlight, reporting clicks as the
    /// recipe it represents.
    /// </summary>
    public class RecipeListSlotController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Image _outcomeIconImage;
        [SerializeField] private Image _backgroundImage;
        [SerializeField] private TMP_Text _nameText;
        [SerializeField] private Button _button;
        [SerializeField] private GameObject _hoverHighlight;

        private RecipeDefinition _recipe;
        private Action<RecipeDefinition> _onClicked;

        private void Awake()
        {
            _button.onClick.AddListener(OnButtonClicked);
        }

        private void OnDestroy()
        {
            _button.onClick.RemoveListener(OnButtonClicked);
        }

        /// <summary>
        /// Must run before the first click; until then the stored callback is null and a click does
        /// nothing.
        /// </summary>
        public void Setup(RecipeDefinition recipe, Action<RecipeDefinition> onClicked)
        {
            _recipe = recipe;
            _onClicked = onClicked;

            Sprite icon = recipe.Outcome.Item != null && recipe.Outcome.Item.GameEntityReference != null
                ? recipe.Outcome.Item.GameEntityReference.InventoryIconIllustration
                : null;
            SetSprite(_outcomeIconImage, icon);
            // The background reuses the outcome icon.
            SetSprite(_backgroundImage, icon);

            _nameText.text = Helpers.ItemQualityHelper.ColorName(
                GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(recipe.NameKey, recipe.Outcome.Quantity),
                recipe.Outcome.Item);
        }

        /// <summary>
        /// Skips missing images, and disables the image when there is no sprite so Unity does not
        /// draw it as a plain colour block.
        /// </summary>
        private static void SetSprite(Image image, Sprite sprite)
        {
            if (image == null) return;

            image.sprite = sprite;
            image.enabled = sprite != null;
        }

        private void OnButtonClicked()
        {
            _onClicked?.Invoke(_recipe);
        }

        /// <summary>
        /// The highlight is optional; without one, hovering changes nothing.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_hoverHighlight != null)
            {
                _hoverHighlight.SetActive(true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_hoverHighlight != null)
            {
                _hoverHighlight.SetActive(false);
            }
        }
    }
}
