/*
 * Polls the context's visual game phase on each physics tick and rewrites the translated label
 * only when the phase changes. _lastGamePhase starts at the enum default, so a first phase equal
 * to that default leaves the label untouched.
 */
using Enums;
using Managers;
using Stats;
using TMPro;
using UnityEngine;

namespace UI
{
    public class GamePhaseWidget : MonoBehaviour
    {
        [SerializeField] private TMP_Text _valueText;

        private GamePhaseEnum _lastGamePhase;

        private void FixedUpdate()
        {
            UpdateGamePhase(GlobalManager.GameContext.VisualCompliantGamePhaseEnum);
        }

        private void UpdateGamePhase(GamePhaseEnum newGamePhase)
        {
            if (newGamePhase == _lastGamePhase)
            {
                return;
            }

            _lastGamePhase = newGamePhase;
            _valueText.text = GlobalLabels.GetTranslatedLabel(newGamePhase);
        }
    }
}
