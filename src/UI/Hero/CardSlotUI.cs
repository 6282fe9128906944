/*
 * Fills a compact card slot with a card definition's illustration, localized title and cost, and
 * shows either the action point bubble or the HP cost bubble. SetupByDefinition is the single
 * entry that sets everything, and the display setters can also be called on their own.
 */
using Cards;
using Enums;
using Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Hero
{
    public class CardSlotUI : MonoBehaviour
    {
        #region SERIALIZED VARIABLES

        [SerializeField] protected Image        _illustrationImage;

        [SerializeField] protected TMP_Text     _nameText;

        [SerializeField] protected TMP_Text     _apCostText;

        [SerializeField] protected GameObject   _apCostBubble;

        [SerializeField] protected GameObject   _hpCostBubble;

        #endregion

        #region GENERAL VARIABLES

        /// <summary>
        /// Read back by CardSlotUIHandler when the slot is right-clicked.
        /// </summary>
        protected CardId      _cardId;
        public CardId      CardId      => _cardId;

        protected int         _pointCost;
        public int         PointCost   => _pointCost;

        protected bool        _hpAsCost   = false;
        #endregion

        #region INTERFACE
        public virtual void SetupByDefinition(CardDefinition definition)
        {
            _cardId = definition.CardId;

            SetIllustrationTexture(definition.Illustration);
            SetName(definition.Title);
            // The cost number is written before the bubble choice, so it is set in both cases.
            SetPointCost(definition.ActionPointCost);

            if (definition.UseHpAsCost)
            {
                SetCostAsHp();
            }
            else
            {
                SetCostAsActionPoints();
            }
        }
        #endregion

        #region CARD DISPLAY
        public void SetCostAsActionPoints()
        {
            _apCostBubble.gameObject.SetActive(true);
            _hpCostBubble.gameObject.SetActive(false);

            _hpAsCost = false;
        }

        public void SetCostAsHp()
        {
            _hpCostBubble.gameObject.SetActive(true);
            _apCostBubble.gameObject.SetActive(false);

            _hpAsCost = true;
        }

        public void SetIllustrationTexture(Texture2D illustrationTexture)
        {
            // Builds a new sprite over the whole texture with a centered pivot on every call; a
            // null texture throws when its width is read.
            _illustrationImage.sprite = Sprite.Create(illustrationTexture,
                new Rect(0, 0, illustrationTexture.width, illustrationTexture.height), new Vector2(0.5f, 0.5f));
        }

        public void SetPointCost(int pointCost)
        {
            _pointCost = pointCost;
            // Costs of zero or less show blank text, so a card costing 0 shows no number.
            if (_pointCost > 0)
            {
                _apCostText.SetText(pointCost.ToString());
            }
            else
            {
                _apCostText.SetText(string.Empty);
            }
        }

        public void SetName(string name)
        {
            // The title goes through GetLocalizedStringOrDefault before display rather than being
            // shown raw.
            _nameText.SetText(GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(name));
        }
        #endregion
    }
}
