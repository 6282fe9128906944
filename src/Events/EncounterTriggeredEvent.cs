/*
 * Read-only event payload for a triggered encounter: its controller and an OnExploration flag,
 * both set only by the constructor. GameObjectiveInteractEncounters reads both.
 */
using Encounters;

namespace Events
{
    public struct EncounterTriggeredEvent
    {
        private EncounterController _encounterController;
        private bool _onExploration;
        public EncounterController EncounterController => _encounterController;
        public bool OnExploration => _onExploration;

        public EncounterTriggeredEvent(EncounterController encounterController, bool onExploration)
        {
            _encounterController = encounterController;
            _onExploration = onExploration;
        }
    }
}
