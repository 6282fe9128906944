/*
 * Every frame writes the player's HP as "current/max", or clears the text when there is no player
 * instance.
 */
using Managers;
using Stats;
using TMPro;
using UnityEngine;

namespace UI
{
    public class HpWidget : MonoBehaviour
    {
        [SerializeField] private TMP_Text _valueText;

        private void Update()
        {
            if (GlobalManager.GameContext.PlayerInstance == null)
            {
                _valueText.text = string.Empty;
                return;
            }

            // The cast truncates the stat value, so 12.7 shows as 12.
            int currHp = (int)GlobalManager.GameContext.PlayerInstance.UnitStats.GetValue(StatID.HP_CURRENT);
            int maxHp = (int)GlobalManager.GameContext.PlayerInstance.UnitStats.GetValue(StatID.HP_MAX);
            _valueText.text = currHp.ToString() + '/' + maxHp.ToString();
        }
    }
}
