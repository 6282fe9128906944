/*
 * Counts interactions with either one entity or a whole entity family, optionally limited to a
 * single dungeon, and caps the count at the target. The description names the entity or the family
 * through the entity_name localization variable before the shared counter description is resolved.
 */
using Enums;
using GameEntities;
using Managers;
using UnityEngine;

namespace Quests.Objectives
{
    public class QuestObjectiveEncounterInteraction : QuestObjectiveCompletion
    {
        [SerializeField] protected Game.GameSetupData _gameSetupDataReference;

        /// <summary>
        /// Chooses between counting by _entityFamily and by _gameEntity; the other field is
        /// ignored.
        /// </summary>
        [SerializeField] protected bool _useEntityFamily;

        [SerializeField] protected GameEntity _gameEntity;
        [SerializeField] protected EntityFamilyTypeEnum _entityFamily;
        /// <summary>
        /// Only when set is the dungeon tag passed on; otherwise interactions from any dungeon
        /// count.
        /// </summary>
        [SerializeField] protected bool _inSpecificDungeon;

        protected override int GetCurrentCompletions()
        {
            // Scoped to the dungeon this objective belongs to, so a quest intended for one level is not closed by an interaction in a different dungeon that happens to share the entity family.
            string dungeonTag = _gameSetupDataReference != null ? _gameSetupDataReference.DungeonSetupTag : null;

            int completions;
            if (_useEntityFamily)
            {
                completions = _inSpecificDungeon
                    ? GlobalManager.GameContext.AccountData.InteractedEntitiesByFamily(_entityFamily, dungeonTag)
                    : GlobalManager.GameContext.AccountData.InteractedEntitiesByFamily(_entityFamily);
            }
            else
            {
                completions = _inSpecificDungeon
                    ? GlobalManager.GameContext.AccountData.InteractedEntitiesByEntityId(_gameEntity.ID, dungeonTag)
                    : GlobalManager.GameContext.AccountData.InteractedEntitiesByEntityId(_gameEntity.ID);
            }

            // With a target of 5 and 7 recorded interactions this returns 5, so progress reads
            // 5/5.
            return Mathf.Min(completions, _requiredCompletions);
        }

        public override string GetDescriptionText()
        {
            string entityName;
            // Family names come from the global labels and entity names from localization, both
            // for the required count.
            if (_useEntityFamily)
                entityName = Stats.GlobalLabels.GetTranslatedLabel(_entityFamily, _requiredCompletions);
            else
                entityName = Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_gameEntity.Name, _requiredCompletions);

            Managers.GlobalManager.LocalizationManager.SetGlobalVariable("entity_name", entityName);
            return base.GetDescriptionText();
        }
    }
}
