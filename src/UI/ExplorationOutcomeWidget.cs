/*
 * Shows the localized label for the game context's end outcome each time the widget is enabled,
 * mapping VICTORY, DEFEAT and RETREAT to their label keys.
 */
using System.Collections.Generic;
using Managers;
using TMPro;
using UnityEngine;

namespace UI
{
    public class ExplorationOutcomeWidget : MonoBehaviour
    {
        [SerializeField] private string _victoryLabel = "ui_victory";
        [SerializeField] private string _defeatLabel = "ui_defeat";
        [SerializeField] private string _retreatLabel = "ui_retreat";

        [SerializeField] private TMP_Text _text;

        private Dictionary<Enums.GameEndOutcome, string> _outcomeLabels = new();


        private void Awake()
        {
            // Built in Awake so it reads the label keys as serialized on the component.
            _outcomeLabels = new Dictionary<Enums.GameEndOutcome, string>
            {
                { Enums.GameEndOutcome.VICTORY, _victoryLabel },
                { Enums.GameEndOutcome.DEFEAT, _defeatLabel },
                { Enums.GameEndOutcome.RETREAT, _retreatLabel }
            };
        }


        private void OnEnable()
        {
            // Only the three mapped outcomes have a label here.
            _text.SetText(GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_outcomeLabels[GlobalManager.GameContext.EndOutcome]));
        }
    }
}
