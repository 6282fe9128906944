/*
 * Read-only event payload holding one combat encounter controller reference, stored by the
 * constructor and exposed through a getter.
 */
using Encounters;

namespace Events
{
    public struct CombatPanelOpenedEvent
    {
        private EncounterControllerCombat _encounterController;
        public EncounterControllerCombat EncounterController => _encounterController;

        public CombatPanelOpenedEvent(EncounterControllerCombat encounterController)
        {
            _encounterController = encounterController;
        }
    }
}
