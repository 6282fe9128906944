/*
 * Read-only event payload that carries only a combat encounter controller reference, set by the
 * constructor; it carries no discount value of its own.
 */
using Encounters;

namespace Events
{
    public struct EngagementCostDiscountChangedEvent
    {
        private EncounterControllerCombat _encounterController;
        public EncounterControllerCombat EncounterController => _encounterController;

        public EngagementCostDiscountChangedEvent(EncounterControllerCombat encounterController)
        {
            _encounterController = encounterController;
        }
    }
}
