/*
 * Read-only event payload that carries only a combat encounter controller reference, set by the
 * constructor; it holds no data about the change itself.
 */
using Encounters;

namespace Events
{
    public struct EngagementCardLogChangedEvent
    {
        private EncounterControllerCombat _encounterController;
        public EncounterControllerCombat EncounterController => _encounterController;

        public EngagementCardLogChangedEvent(EncounterControllerCombat encounterController)
        {
            _encounterController = encounterController;
        }
    }
}
