/*
 * Switches which of the root, main and in-game menu controllers is shown, in response to
 * campaign-session events and to game start and end. Campaign events are subscribed in Awake and
 * game events in Start, and OnDestroy unsubscribes all four. The root controller is optional and
 * is null-checked everywhere it is used.
 */
using Campaigns;
using Events;
using UI;
using UnityEngine;

namespace Managers {
    public class MenuManager : MonoBehaviour {
        [SerializeField] private MenuController _rootMenuController;
        [SerializeField] private MenuController _mainMenuController;
        [SerializeField] private MenuController _inGameMenuController;
        [SerializeField] private Page _explorationSummaryPage;

        public MenuController RootMenuController => _rootMenuController;
        public MenuController MainMenuController => _mainMenuController;

        public void SwitchToMainMenu() {
            _inGameMenuController.TurnOff();
            _mainMenuController.TurnOn();
        }

        private void Awake() {
            // Subscribe before anything can fire these.
            CampaignSession.OnCampaignOpened += OnCampaignOpened;
            CampaignSession.OnRootMenuShown += ShowRootTree;
        }

        private void OnDestroy() {
            CampaignSession.OnCampaignOpened -= OnCampaignOpened;
            CampaignSession.OnRootMenuShown -= ShowRootTree;
            GameEventDispatcher.OnGameStart -= OnGameStart;
            GameEventDispatcher.OnGameEnd -= OnGameEnd;
        }

        private void Start() {
            // OnDestroy removes these handlers even if Start never ran, and removing a handler
            // that was never added does nothing.
            GameEventDispatcher.OnGameStart += OnGameStart;
            GameEventDispatcher.OnGameEnd += OnGameEnd;
        }

        private void OnCampaignOpened() {
            // Pages are popped before the controller is turned off, so the root tree opens empty
            // the next time ShowRootTree turns it on.
            if (_rootMenuController != null) {
                _rootMenuController.PopAllPages();
                _rootMenuController.TurnOff();
            }
            _mainMenuController.TurnOn();
            ScreenFade.MenuShown();
        }

        public void ShowRootTree() {
            _mainMenuController.TurnOff();
            if (_rootMenuController != null) _rootMenuController.TurnOn();
            ScreenFade.MenuShown();
        }

        private void OnGameStart(GameStartEvent eventData) {
            // The main menu is collapsed before it is turned off, and the in-game menu is reset
            // after it is turned on.
            _mainMenuController.CollapseToSection();
            _mainMenuController.TurnOff();
            _inGameMenuController.TurnOn();
            _inGameMenuController.ResetToInitialPage();
        }

        private void OnGameEnd(GameEndEvent eventData) {
            // Only pushes the summary onto the in-game menu, and no controller is switched.
            _inGameMenuController.PushPage(_explorationSummaryPage);
        }
    }
}
