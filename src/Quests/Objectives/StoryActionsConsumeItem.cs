/*
 * Takes a number of one item from the guild. The action is available while the guild holds that
 * amount, and using it spends the items and, if a destination inventory is set, adds the same
 * amount there. It also hands the item sprite to the success effect's particle bridge.
 */
using Enums;
using Inventory;
using Managers;
using UnityEngine;

namespace Quests.Objectives
{
    public class StoryActionsConsumeItem : StoryActions
    {
        [SerializeField] protected ItemId _itemId;
        [SerializeField] protected int _amount;
        [SerializeField] protected Sprite _itemSprite;
        [SerializeField] protected InventoryControllerLogic _destinationInventoryController;

        public override bool ActionRequirementsMeet()
        {
            return GlobalManager.GuildLogic.HasItem(_itemId, _amount);
        }

        /// <summary>
        /// The spend comes first, so a failed spend returns false and adds nothing; the result of
        /// TryAddItem does not change the outcome.
        /// </summary>
        protected override bool ActionLogic()
        {
            if (!GlobalManager.GuildLogic.SpendItem(_itemId, _amount))
            {
                return false;
            }

            if (_destinationInventoryController != null)
            {
                _destinationInventoryController.TryAddItem(_itemId, _amount);
            }

            return true;
        }

        protected override void OnActionSuccess(GameObject successPrefabInstance)
        {
            if (successPrefabInstance == null)
            {
                return;
            }

            if (successPrefabInstance.TryGetComponent(out ParticleSystemBridge particleBridge))
            {
                particleBridge.SetMainSprite(_itemSprite);
            }
        }

        public override int GetAmountValue()
        {
            return _amount;
        }

        public override string GetActionText()
        {
            // Passes the amount under the key "tot_amount" to the localized text.
            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_actionLabel, "tot_amount", _amount);
        }
    }
}
