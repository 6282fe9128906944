/*
 * One authored rule in a rejection feedback table: it matches a set of rejection flags and an
 * entity type, and DescribeMismatch reports which test failed, checking in the same order.
 */
using System;
using Enums;
using UnityEngine;

namespace Interaction.Feedback
{
    [Serializable]
    public class CardPlayRejectionFeedbackRule
    {
        [SerializeField]
        private CardPlayRejectionReasonEnum _requiredReasons;
        [SerializeField]
        private CardPlayRejectionReasonEnum _excludedReasons;
        [SerializeField]
        private EntityTypeEnum[] _entityTypeFilter;
        [SerializeField]
        private string _messageLabel;
        
        public string MessageLabel => _messageLabel;

        public bool Matches(CardPlayRejectionReasonEnum reasons, EntityTypeEnum entityType)
        {
            // Every required flag must be present. With WRONG_GAME_PHASE required,
            // WRONG_GAME_PHASE | RECENT_BOARD_DRAG passes and WRONG_DRAGGING_STATE alone fails; a
            // rule with no required flags always passes this test.
            if ((reasons & _requiredReasons) != _requiredReasons)
            {
                return false;
            }
            
            // Any single excluded flag that is present rejects the rule.
            if ((reasons & _excludedReasons) != 0)
            {
                return false;
            }
            
            return EntityTypeIsAllowed(entityType);
        }

        public string DescribeMismatch(CardPlayRejectionReasonEnum reasons, EntityTypeEnum entityType)
        {
            // Only the first failing test is reported, in the order Matches checks them.
            CardPlayRejectionReasonEnum missingRequired = _requiredReasons & ~reasons;
            if (missingRequired != 0)
            {
                return $"required reasons not present : [{missingRequired}]";
            }
            
            CardPlayRejectionReasonEnum presentExcluded = _excludedReasons & reasons;
            if (presentExcluded != 0)
            {
                return $"excluded reasons present : [{presentExcluded}]";
            }
            
            if (!EntityTypeIsAllowed(entityType))
            {
                // Only reached with a non-empty filter, since EntityTypeIsAllowed accepts a null
                // or empty one.
                return $"entity type [{entityType}] not in filter [{string.Join(", ", _entityTypeFilter)}]";
            }
            
            return "matches";
        }

        private bool EntityTypeIsAllowed(EntityTypeEnum entityType)
        {
            // A null or empty filter accepts every entity type.
            if (_entityTypeFilter == null || _entityTypeFilter.Length == 0)
            {
                return true;
            }
            
            foreach (EntityTypeEnum allowedType in _entityTypeFilter)
            {
                if (allowedType == entityType)
                {
                    return true;
                }
            }
            
            return false;
        }
    }
}
