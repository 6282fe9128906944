/*
 * Whenever a quest completes or the guild levels up, reruns the shelf unlock pass and saves the
 * account if it opened a shelf or unlocked a card. Events that arrive before the first account
 * load are ignored.
 */
using Cards.Progression;
using Cards.Shelves.Conditions;
using Events;
using Player;
using UnityEngine;

namespace Cards.Shelves
{
    /// <summary>
    /// Evaluates the library shelves whenever something that could open one happens: a quest completed,
    /// or the guild levelled up.
    /// </summary>
    public class LibraryShelfUnlockListener : MonoBehaviour
    {
        /// <summary>
        /// Set on the first account load and never cleared; events before that are dropped, not
        /// queued.
        /// </summary>
        private bool _accountLoaded;

        private void Awake()
        {
            AccountData.OnLoaded += OnAccountDataLoaded;
            GameEventDispatcher.OnQuestCompleted += OnQuestCompleted;
            GameEventDispatcher.OnGuildLevelUp += OnGuildLevelUp;
        }

        private void OnDestroy()
        {
            // The events are static, so without unsubscribing they would keep calling this
            // destroyed component.
            AccountData.OnLoaded -= OnAccountDataLoaded;
            GameEventDispatcher.OnQuestCompleted -= OnQuestCompleted;
            GameEventDispatcher.OnGuildLevelUp -= OnGuildLevelUp;
        }

        private void OnAccountDataLoaded()
        {
            _accountLoaded = true;
        }

        private void OnQuestCompleted(QuestCompletedEvent eventData)
        {
            Evaluate();
        }

        private void OnGuildLevelUp(GuildLevelUpEvent eventData)
        {
            Evaluate();
        }

        private void Evaluate()
        {
            if (!_accountLoaded)
                return;

            LibraryShelves.EvaluateAndSave();
        }
    }
}
