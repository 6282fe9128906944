/*
 * Combat variant of the creature controller: triggering hands the encounter to the global
 * CombatController, and termination also stops it blocking passage.
 */
using Combat;
using Enums;
using Managers;

namespace Encounters
{
    public class EncounterControllerCombat : EncounterControllerCreature
    {
        protected override bool TriggerLogic(bool onExploration)
        {
            GlobalManager.CombatController.SetupCombatEncounter(this);

            return true;
        }

        protected override void TerminateLogic()
        {
            base.TerminateLogic();

            SetBlocksPassage(false);
        }
    }
}
