/*
 * Fills the tooltip from the encounter linked to a CardEncounterIconController on the same
 * GameObject. It localizes the name and description of the encounter's entity and uses that
 * entity's inventory icon.
 */
using UnityEngine;

namespace UI.Tooltip
{
    public class TooltipDataAdapterEncounter : TooltipDataAdapter
    {
        public override void Refresh()
        {
            // Looked up again on every Refresh, so a component added or replaced later is picked
            // up.
            Visual.Cards.CardEncounterIconController cardEncounterIconController = GetComponent<Visual.Cards.CardEncounterIconController>();
            Encounters.EncounterController encounterController = cardEncounterIconController?.EncounterController;

            // A missing icon controller and a missing encounter both lead to placeholder text and
            // invalid data.
            if (encounterController == null)
            {
                TooltipName = "#NAME";
                TooltipText = "#DESCRIPTION";
                TooltipIllustration = null;
                _isDataValid = false;
            }
            else
            {
                var encounterName = encounterController.EncounterGameEntity.Name;
                TooltipName = Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(encounterName);

                var encounterDescription = encounterController.EncounterGameEntity.Description;
                TooltipText = Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(encounterDescription);

                TooltipIllustration = encounterController.EncounterGameEntity.InventoryIconIllustration;
                _isDataValid = true;
            }
        }
    }
}
