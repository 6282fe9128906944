/*
 * Runs while exploration is halted by encounters. On entry it highlights each blocking encounter
 * whose entity carries a surface-fill visual controller, and installs the click-on-void action. On
 * exit it deactivates those highlights and resets the empty-click action. Blockers are taken from
 * the board's last exploration data. A coroutine repeats the highlight pass one frame later if the
 * state is still active. Each pass clears and refills the list that OnExitLogic turns off.
 */
using System.Collections;
using System.Collections.Generic;
using Dungeon;
using Encounters;
using Helpers;
using Managers;
using UnityEngine;

namespace Game.States
{
    public class GameStateBlockedExploration : GameState
    {
        /// <summary>
        /// Action set as the empty-click action while this state is active.
        /// </summary>
        [SerializeField] private Interaction.Actions.Action _clickOnVoidAction;

        private List<Visual.ActionVisualControllers.GenericSurfaceFillVisualController> _visualControllerList = new List<Visual.ActionVisualControllers.GenericSurfaceFillVisualController>();

        public override void OnEnterLogic()
        {
            ActivateBlockingHighlight("immediate");
            Interaction.EmptyClickActionController.SetEmptyClickAction(_clickOnVoidAction);

            //Highlights are keyed to the controllers found now; an encounter created later in the same frame would be missed, so retry once on the next frame.
            StartCoroutine(ReactivateBlockingHighlightNextFrame());
        }

        private IEnumerator ReactivateBlockingHighlightNextFrame()
        {
            yield return null;
            // _active is false once OnExit has run, so a state left within the frame does not
            // highlight again.
            if (_active) ActivateBlockingHighlight("deferred");
        }

        private void ActivateBlockingHighlight(string pass = "immediate")
        {
            ExplorationObserver lastExplorationData = GlobalManager.DungeonBoardController.LastExplorationData;
            List<EncounterController> blockingEncounterControllerList = DungeonExplorationHelper.GetExplorationBlockingEncounterControllerList(lastExplorationData);

            // -1 marks a missing observer in the log line.
            int exploredRoomCount = lastExplorationData == null ? -1 : lastExplorationData.ExploredRoomList.Count;
            // Counted over the global encounter list for logging only; this is not the list that
            // gets highlighted.
            int blockerCount = EncounterController.GlobalEncounterList.FindAll(c => c != null && c.IsTriggerable() && c.BlocksExploration()).Count;
            Debug.Log("BLOCKED EXPLORATION [" + pass + "] : observer=" + (lastExplorationData == null ? "NULL" : "ok") + " " +
                      $"roomsWalked={exploredRoomCount} blockersOnBoard={blockerCount} " +
                      $"blockingEncounters={blockingEncounterControllerList.Count}");

            // The deferred pass replaces the immediate pass's list, so OnExitLogic deactivates the
            // controllers found by the latest pass.
            _visualControllerList.Clear();

            foreach (var encounterController in blockingEncounterControllerList)
            {
                // Encounters without an entity, or without the visual controller, are skipped
                // silently; the warning below fires only when none were found.
                if (encounterController == null || encounterController.EncounterGameEntity == null) continue;
                if (!encounterController.EncounterGameEntity.TryGetComponent(out Visual.ActionVisualControllers.GenericSurfaceFillVisualController visualController)) continue;

                _visualControllerList.Add(visualController);
                visualController.Activate(GlobalManager.GameContext);
            }

            if (_visualControllerList.Count == 0)
                Debug.LogWarning("GAME STATE BLOCKED EXPLORATION [" + pass + "] : No visual controller found for blocking encounters");
            else
                Debug.Log($"BLOCKED EXPLORATION [{pass}] : activated {_visualControllerList.Count} highlight(s)");
        }

        public override void OnExitLogic()
        {
            foreach (var visualController in _visualControllerList)
                visualController.Deactivate(GlobalManager.GameContext);

            Interaction.EmptyClickActionController.ResetAction();
        }
    }
}
