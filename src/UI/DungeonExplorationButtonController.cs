/*
 * Shows the resumable-run marker on a dungeon's menu button each time the button is enabled,
 * asking that dungeon's GameStarter whether a run can be resumed.
 */
using Game;
using Managers;
using UnityEngine;

namespace UI
{
    public class DungeonExplorationButtonController : MonoBehaviour
    {
        [Tooltip("SnapshotPresent child. Enabled when this dungeon has a resumable run.")]
        [SerializeField] private GameObject _snapshotPresent;

        [Tooltip("GameStarter of this dungeon. Per-instance: it carries the GameSetupData that identifies which dungeon this button is for.")]
        [SerializeField] private GameStarter _gameStarter;


        private void OnEnable()
        {
            RefreshSnapshotPresent();
        }

        private void RefreshSnapshotPresent()
        {
            if (_snapshotPresent == null || _gameStarter == null)
            {
                Debug.LogError($"DUNGEON EXPLORATION BUTTON : Missing references on {name}", this);
                return;
            }

            // Without a GlobalManager the marker stays hidden and the starter is not asked.
            bool hasRun = GlobalManager.Instance != null && _gameStarter.HasResumableRun();
            _snapshotPresent.SetActive(hasRun);
        }
    }
}
