/*
 * Moves the Settings page through the MenuController stack above it: Back pops the top page and
 * OpenCredits pushes the credits page, each looking up the controller first.
 */
using UnityEngine;

namespace UI.SettingsPage
{
    /// <summary>
    /// The Settings page's own navigation: its Back button, and the CREDITS button opening the
    /// nested credits page.
    /// </summary>
    public class SettingsPageNavigation : MonoBehaviour
    {
        [Tooltip("The credits page, nested in the Settings page. Pushed over it by Credits; its own Back pops it.")]
        [SerializeField] private Page _creditsPage;

        private MenuController _menuController;

        public void Back()
        {
            MenuController menuController = FindMenuController();
            if (menuController != null)
                menuController.PopPage();
        }

        public void OpenCredits()
        {
            MenuController menuController = FindMenuController();
            // With no credits page set, the button does nothing and logs nothing.
            if (menuController != null && _creditsPage != null)
                menuController.PushPage(_creditsPage);
        }

        /// <summary>
        /// Found through the parents, inactive ones included, and cached; while none is found,
        /// every call searches again and logs an error.
        /// </summary>
        private MenuController FindMenuController()
        {
            if (_menuController == null)
                _menuController = GetComponentInParent<MenuController>(true);
            if (_menuController == null)
                Debug.LogError($"SETTINGS PAGE : '{name}' is not under a MenuController - Back and Credits do nothing.", this);
            return _menuController;
        }
    }
}
