using System.Collections;
using Helpers;
using Inventory;
using Managers;
using TMPro;
using UI.Dialogs;
using UI.Inventory;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Market
{
    /// <summary>
    /// Shared click flow for a market side: check slot, price and maximum, then open a quantity
    /// dialog whose confirm runs Execute.
    /// </summary>
    public abstract class MarketInteractionControllerBase : MonoBehaviour, IInventorySlotClickHandler, IInventorySlotPriceProvider
    {
        /// <summary>The container whose slots this controller acts on.</summary>
        protected abstract ItemContainer Container { get; }

        /// <summary>LOC key of the dialog's confirmation button.</summary>
        protected abstract string ConfirmLabelKey { get; }

        /// <summary>LOC key of the summary line's label.</summary>
        protected abstract string TotalLabelKey { get; }

        /// <summary>The debug log's word, such as "buy".</summary>
        protected abstract string Verb { get; }

        /// <summary>
        /// This side's price for <paramref name="item"/>, or false when there is none.
        /// </summary>
        public abstract bool TryGetUnitPrice(ItemDefinition item, out int unitPrice);

        public PointerEventData.InputButton TriggerButton => PointerEventData.InputButton.Left;

        /// <summary>
        /// The most of this slot the quantity dialog may offer.
        /// </summary>
        protected abstract int ResolveMaximum(ItemSlot slot, int unitPrice);

        /// <summary>Moves the chosen quantity through the market this controller is bound to.</summary>
        protected abstract void Execute(int slotIndex, int quantity);



        /// <summary>
        /// Null when GlobalManager has no instance, so callers check before use.
        /// </summary>
        protected static MarketManager Market => GlobalManager.Instance != null ? GlobalManager.MarketManager : null;

        /// <summary>
        /// The budget passed to the quantity dialog, or null for none.
        /// </summary>
        protected virtual int? Budget => null;

        /// <summary>
        /// Each failed check returns quietly or logs; the dialog opens only once every check
        /// passes.
        /// </summary>
        public void OnSlotClicked(int slotIndex)
        {
            var market = Market;
            var container = Container;

            if (market == null || container == null)
            {
                Debug.LogWarning($"MARKET : {GetType().Name} has no market or container to act on.", this);
                return;
            }

            // Out-of-range indices are ignored without a log.
            if (slotIndex < 0 || slotIndex >= container.SlotCount)
                return;

            var slot = container.GetSlot(slotIndex);

            if (slot.IsEmpty)
                return;

            var definition = slot.Stack.definition;

            // A stocked item with no price on this side is not offered.
            if (!TryGetUnitPrice(definition, out int unitPrice))
            {
                Debug.Log($"MARKET : Cannot {Verb} {definition.name}, it has no price.", this);
                return;
            }

            int maximum = ResolveMaximum(slot, unitPrice);

            // A maximum below one would leave the dialog nothing to choose, so it is not opened.
            if (maximum < 1)
            {
                Debug.Log($"MARKET : Cannot {Verb} {definition.name}, nothing can be offered (unit price {unitPrice}).", this);
                return;
            }

            var dialog = GlobalManager.QuantityDialogController;

            if (dialog == null)
            {
                Debug.LogWarning("MARKET : No quantity dialog wired on GlobalManager.", this);
                return;
            }

            // The callback captures slotIndex, not the slot, so Execute acts on whatever that slot
            // holds at confirm time.
            dialog.Open(new QuantityDialogRequest
            {
                Icon = IconOf(definition),
                ItemName = NameOf(definition),
                UnitPrice = unitPrice,
                Max = maximum,
                ConfirmLabelKey = ConfirmLabelKey,
                TotalLabelKey = TotalLabelKey,
                CurrencyIcon = market.CurrencyIcon,
                Budget = Budget,
                OnConfirm = quantity => Execute(slotIndex, quantity),
            });
        }

        private static Sprite IconOf(ItemDefinition definition)
        {
            return definition.GameEntityReference != null ? definition.GameEntityReference.InventoryIconIllustration : null;
        }

        /// <summary>
        /// The displayed name, tinted by the definition's quality; falls back to the asset's own name when it is not
        /// wired to a game entity.
        /// </summary>
        private static string NameOf(ItemDefinition definition)
        {
            // Falls back to the asset name, shown without the quality tint.
            if (definition.GameEntityReference == null)
                return definition.name;

            return ItemQualityHelper.ColorName(
                GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(definition.GameEntityReference.Name), definition);
        }
    }
}
