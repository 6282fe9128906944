/*
 * Payload naming the quest that was completed, as the Quest object itself.
 */
using Quests;

namespace Events
{
    public struct QuestCompletedEvent
    {
        private Quest _quest;

        public Quest Quest => _quest;

        public QuestCompletedEvent(Quest quest)
        {
            _quest = quest;
        }
    }
}
