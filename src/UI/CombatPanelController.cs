/*
 * Drives the combat encounter's info panel. SetEncounterController stores the encounter and fills
 * the entity view with its creature. EnablePanel then activates the panel, rebuilds its layout,
 * places it near the creature and raises the combat-panel-opened event, while DisablePanel hides
 * it again. Awake caches the rect transform and parent canvas that positioning uses, and puts the
 * Engage/Retreat container under an interaction category. If EnablePanel runs before
 * SetEncounterController, positioning is skipped and the event carries a null controller.
 */
using Encounters;
using Events;
using UI.Positioning;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class CombatPanelController : MonoBehaviour
    {
        [SerializeField] private EntityInfoView _entityInfoView;
        /// <summary>
        /// Passed unchanged to UIWorldSpacePanelAutoPositioner.TryAutoPosition together with the
        /// creature's transform.
        /// </summary>
        [SerializeField] private float _offset;

        [Tooltip("The container holding Engage and Retreat. Left empty, the direct child named 'Buttons' is used.")]
        [SerializeField] private Transform _buttonsContainer;

        private EncounterControllerCombat _encounterControllerCombat;
        private RectTransform _rectTransform;
        private Canvas _canvas;

        public bool IsEnabled()
        {
            return gameObject.activeSelf;
        }

        private void Awake()
        {
            // Null when the panel has no RectTransform; EnablePanel and AutoPositionPanel then
            // skip the layout rebuild and placement.
            _rectTransform = transform as RectTransform;
            _canvas = GetComponentInParent<Canvas>();


            GateButtons();
        }

        // Puts the shared Engage/Retreat container under the COMBAT_PANEL interaction category,
        // so a tutorial step can suppress both buttons.
        private void GateButtons()
        {
            Transform buttons = _buttonsContainer != null ? _buttonsContainer : transform.Find("Buttons");
            if (buttons == null)
            {
                Debug.LogWarning($"COMBAT PANEL CONTROLLER : no 'Buttons' container - Engage and Retreat cannot be suppressed by a tutorial step", this);
                return;
            }

            // An existing group on the container is reused, so a second component is never added.
            UIInteractionCategoryGroup gate = buttons.GetComponent<UIInteractionCategoryGroup>();
            if (gate == null)
            {
                gate = buttons.gameObject.AddComponent<UIInteractionCategoryGroup>();
            }
            gate.SetCategory(Enums.InteractionCategoryEnum.COMBAT_PANEL);
        }

        public void SetEncounterController(EncounterControllerCombat encounterControllerCombat)
        {
            _encounterControllerCombat = encounterControllerCombat;

            if (_entityInfoView != null)
            {
                // SetEntity clears the view when the creature is null.
                _entityInfoView.SetEntity(_encounterControllerCombat.GameEntityCreature);
                return;
            }

            Debug.LogWarning($"COMBAT PANEL CONTROLLER : no EntityInfoView assigned", this);
        }

        public void EnablePanel()
        {
            gameObject.SetActive(true);

            if (_rectTransform != null)
            {
                // Rebuilt right after activation, so the panel's size matches its new content
                // before AutoPositionPanel places it.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransform);
            }

            AutoPositionPanel();

            // Raised after the positioning step, whether or not positioning actually ran.
            GameEventDispatcher.InvokeOnCombatPanelOpened(new CombatPanelOpenedEvent(_encounterControllerCombat));
        }


        public void DisablePanel()
        {
            gameObject.SetActive(false);
        }


        private void AutoPositionPanel()
        {
            // Without a rect, an encounter or its creature there is nothing to anchor to, so the
            // panel keeps its last position.
            if (_rectTransform == null || _encounterControllerCombat == null || _encounterControllerCombat.GameEntityCreature == null)
            {
                return;
            }

            UIWorldSpacePanelAutoPositioner.TryAutoPosition(
                _rectTransform,
                _encounterControllerCombat.GameEntityCreature.transform,
                _offset,
                _canvas);
        }
    }
}
