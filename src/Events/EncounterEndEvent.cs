/*
 * Event payload reporting how an encounter ended: the outcome plus the controller that ran it.
 * IsPickable and IsCombat test the controller's runtime type, so a null controller makes both
 * false, and a controller of neither subtype also answers false to both.
 */
using Encounters;
using Enums;

namespace Events
{
    public struct EncounterEndEvent
    {
        private EncounterOutcome _encounterOutcome;
        private EncounterController _encounterController;

        public EncounterOutcome EncounterOutcome => _encounterOutcome;
        public EncounterController EncounterController => _encounterController;


        public bool IsPickable()
        {
            return _encounterController is EncounterControllerPickable;
        }

        public bool IsCombat()
        {
            return _encounterController is EncounterControllerCombat;
        }

        public EncounterEndEvent(EncounterController encounterObject, EncounterOutcome encounterOutcome)
        {
            _encounterController = encounterObject;
            _encounterOutcome = encounterOutcome;
        }
    }

}
