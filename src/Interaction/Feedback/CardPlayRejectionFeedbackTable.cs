/*
 * Turns a set of card-play rejection flags and an entity type into a localized player message,
 * using the first rule in authored order that matches. A matching rule with no label stops the
 * search and yields no message, so it silences the rules after it. When nothing matches and
 * logging is on, it logs the flags, the entity type, the current game phase, the dragging state
 * and the dragged object, with each rule's mismatch reason, so the missing rule can be authored.
 */
using System;
using System.Collections.Generic;
using Enums;
using Game;
using Managers;
using UnityEngine;

namespace Interaction.Feedback
{
    [CreateAssetMenu(menuName = "DcgAssets/CardPlayRejectionFeedbackTable")]
    public class CardPlayRejectionFeedbackTable : ScriptableObject
    {
        [SerializeField]
        private CardPlayRejectionFeedbackRule[] _ruleList;
        [Tooltip("Log the full computed context whenever a rejection matches no rule, to author the rule that would catch it.")]
        [SerializeField]
        private bool _logUnmatchedRejections = true;

        public bool TryGetMessage(CardPlayRejectionReasonEnum reasons, EntityTypeEnum entityType, out string message)
        {
            // message is empty on every false return.
            message = string.Empty;
            
            if (_ruleList != null)
            {
                foreach (CardPlayRejectionFeedbackRule rule in _ruleList)
                {
                    if (rule == null || !rule.Matches(reasons, entityType))
                    {
                        continue;
                    }
                    
                    // Returns before the unmatched log, so a silent match is not reported.
                    if (string.IsNullOrEmpty(rule.MessageLabel))
                    {
                        return false;
                    }
                    
                    message = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(rule.MessageLabel, 0);
                    return true;
                }
            }
            
            LogUnmatchedRejection(reasons, entityType);
            return false;
        }

        /// <summary>
        /// Logs the context of a rejection that no rule matched, to help author the rule
        /// that would catch it.
        /// </summary>
        private void LogUnmatchedRejection(CardPlayRejectionReasonEnum reasons, EntityTypeEnum entityType)
        {
            if (!_logUnmatchedRejections)
            {
                return;
            }
            
            // Game state is read from the global context rather than the caller, so the log shows
            // the state at the moment of logging.
            GameContext gameState = GlobalManager.GameContext;
            System.Text.StringBuilder message = new System.Text.StringBuilder();
            message.AppendLine($"CardPlayRejectionFeedbackTable : no rule matched rejection on '{name}'.");
            message.AppendLine($"  Reasons raw value : {(int)reasons}");
            message.AppendLine($"  Reasons flags     : [{DescribeFlags(reasons)}]");
            message.AppendLine($"  Entity type       : {entityType}");
            message.AppendLine($"  Game phase        : {gameState.GamePhaseEnum}");
            message.AppendLine($"  Dragging state    : {gameState.GetDraggingState()}");
            message.AppendLine($"  Dragging object   : {(gameState.DraggingEntityObject != null ? gameState.DraggingEntityObject.name : "none")}");
            
            // A missing or empty rule list ends the log early, since there are no mismatches to
            // list.
            if (_ruleList == null || _ruleList.Length == 0)
            {
                message.AppendLine("  Rules             : table is empty, add a rule requiring the flags above.");
                Debug.Log(message.ToString());
                return;
            }
            
            message.AppendLine($"  Rules checked     : {_ruleList.Length}");
            for (int i = 0; i < _ruleList.Length; i++)
            {
                CardPlayRejectionFeedbackRule rule = _ruleList[i];
                if (rule == null)
                {
                    message.AppendLine($"    [{i}] <null entry>");
                    continue;
                }
                
                // Rules without a label print as <silent>, matching the silent case of
                // TryGetMessage.
                string ruleLabel = string.IsNullOrEmpty(rule.MessageLabel) ? "<silent>" : rule.MessageLabel;
                message.AppendLine($"    [{i}] {ruleLabel} : {rule.DescribeMismatch(reasons, entityType)}");
            }
            
            Debug.Log(message.ToString());
        }

        private static string DescribeFlags(CardPlayRejectionReasonEnum reasons)
        {
            // Zero has no bit set, so NONE is returned by name.
            if (reasons == CardPlayRejectionReasonEnum.NONE)
            {
                return "NONE";
            }
            
            List<string> flags = new List<string>();
            foreach (CardPlayRejectionReasonEnum flag in Enum.GetValues(typeof(CardPlayRejectionReasonEnum)))
            {
                int value = (int)flag;
                // Only single-bit values are listed and combined members are skipped: for 4, 4 & 3
                // is 0 and it is kept; for 6, 6 & 5 is 4 and it is skipped.
                if (value == 0 || (value & (value - 1)) != 0)
                {
                    continue;
                }
                
                if (reasons.HasFlag(flag))
                {
                    flags.Add(flag.ToString());
                }
            }
            
            // Flags appear in ascending value order, the order Enum.GetValues returns.
            return string.Join(" | ", flags);
        }
    }
}
