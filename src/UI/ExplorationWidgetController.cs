/*
 * Switches the exploration panel between a continue-or-explore layout and a plain explore layout,
 * depending on whether the starter reports a resumable run for this widget's setup data, and sends
 * the panel's buttons to the game starter. Start fills the dungeon info panel once from the setup
 * data, while OnEnable rechecks the layout every time the widget is shown. Every path hands the
 * setup data to the starter before asking or starting anything. Starting over a resumable run goes
 * through a confirmation dialog first.
 */
using Game;
using Managers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace UI
{
    public class ExplorationWidgetController : MonoBehaviour
    {
        [SerializeField] private DungeonInfoController _dungeonInfoController;
        [SerializeField] protected GameSetupData _gameSetupData;
        [SerializeField] protected GameStarter _gameStarter;

        [Tooltip("Holds Button_Continue and Button_Explore. Shown when this dungeon has a resumable run.")]
        [SerializeField] private GameObject _withSnapshotContainer;

        [Tooltip("Holds the plain explore button. Shown when this dungeon has no resumable run.")]
        [SerializeField] private GameObject _noSnapshotContainer;

        private void Start()
        {
            if (_gameSetupData == null || _dungeonInfoController == null)
            {
                Debug.LogError("EXPLORATION WIDGET CONTROLLER: Missing references in ExplorationWidgetController.");
                return;
            }
            _dungeonInfoController.SetupByGameData(_gameSetupData);
        }

        private void OnEnable() 
        {
            RefreshSnapshotContainers();
        }

        private void RefreshSnapshotContainers()
        {
            if (_withSnapshotContainer == null || _noSnapshotContainer == null)
            {
                Debug.LogError("EXPLORATION WIDGET CONTROLLER: Missing snapshot container references.");
                return;
            }

            if (_gameSetupData == null || _gameStarter == null)
            {
                Debug.LogError("EXPLORATION WIDGET CONTROLLER: Missing references, cannot refresh snapshot containers.");
                return;
            }

            _gameStarter.SetGameSetupData(_gameSetupData);

            // Without a global manager no resumable run is reported, so the plain explore layout
            // is shown.
            bool hasSnapshot = GlobalManager.Instance != null && _gameStarter.HasResumableRun();

            // Exactly one of the two containers is active after a refresh.
            _withSnapshotContainer.SetActive(hasSnapshot);
            _noSnapshotContainer.SetActive(!hasSnapshot);
        }

        public void RequestNewRun()
        {
            _gameStarter.SetGameSetupData(_gameSetupData);
            // With no run to lose, the new game starts at once with no prompt.
            if (!_gameStarter.HasResumableRun())
            {
                _gameStarter.StartNewGame();
                return;
            }

            // The start is passed to the dialog as a callback instead of running here, with the
            // erase-save label key as the dialog text.
            GlobalManager.ConfirmationDialogController.Open(
                "ui_erase_saved_game",
                () => _gameStarter.StartNewGame());
        }

        public void RequestContinueRun()
        {
            _gameStarter.SetGameSetupData(_gameSetupData);
            _gameStarter.ContinueRun();
        }
    }
}
