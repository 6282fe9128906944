/*
 * Extends the encounter icon for creatures by writing the creature's unit HP into a label after
 * the base setup has run.
 */
using Encounters;
using UnityEngine;

namespace Visual.Cards
{
    public class CardEncounterIconControllerCreature : CardEncounterIconController
    {
        [SerializeField] private UI.StringWidget _labelWidget;

        public override void SetupByEncounterController(EncounterController encounterController)
        {
            base.SetupByEncounterController(encounterController);

            // Any other encounter type logs an error and keeps only the base setup.
            if (encounterController is not EncounterControllerCreature controllerCreature)
            {
                Debug.LogError("CardEncounterIconControllerCreature: encounterController is not a EncounterControllerCreature.");
                return;
            }

            _labelWidget.SetText(controllerCreature.GameEntityCreature.UnitHP.ToString());
        }
    }
}
