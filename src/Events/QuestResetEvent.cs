/*
 * Payload naming the quest that was reset, as the Quest object itself.
 */
using Quests;

namespace Events
{
    public struct QuestResetEvent
    {
        private Quest _quest;

        public Quest Quest => _quest;

        public QuestResetEvent(Quest quest)
        {
            _quest = quest;
        }
    }
}
