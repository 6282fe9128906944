/*
 * Counts an item held in the player's inventory plus the guild vault against the required amount,
 * and names that item in its localized description.
 */
using UnityEngine;
using Managers;
using GameEntities;

namespace Quests.Objectives
{
    public class QuestObjectiveCollectItem : QuestObjectiveCompletion
    {
        [SerializeField] protected GameEntity _gameEntity;

        protected override int GetCurrentCompletions()
        {
            // In player inventory and guild vault.
            return GlobalManager.GameContext.PlayerInstance.InventoryController.GetAvailableQuantity(_gameEntity.ID) + GlobalManager.GuildLogic.GetItemQuantity(_gameEntity.ID);
        }

        public override string GetDescriptionText()
        {
            string entityName = Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_gameEntity.Name, _requiredCompletions);
            // The global must be set before base.GetDescriptionText resolves the label that reads
            // it.
            Managers.GlobalManager.LocalizationManager.SetGlobalVariable("entity_name", entityName);
            return base.GetDescriptionText();
        }
    }
}
