/*
 * On each physics tick, writes the account's recorded maximum floor for the linked dungeon,
 * formatted against that dungeon's last floor by DungeonLevelWidget.FormatFloor.
 */
using Game;
using Helpers;
using Managers;
using TMPro;
using UnityEngine;

namespace UI
{
    public class MaxExploredLevelWidget : MonoBehaviour
    {
        [SerializeField] private TMP_Text _valueText;
        [SerializeField] private DungeonInfoController _dungeonInfoController;

        private void FixedUpdate()
        {
            UpdateValue();
        }

        private void UpdateValue()
        {
            // A missing controller and missing setup data both end in the same early return,
            // leaving the text unchanged.
            GameSetupData gameSetupData = _dungeonInfoController == null ? null : _dungeonInfoController.GameSetupData;
            if (gameSetupData == null)
            {
                return;
            }

            string propertyKey = AccountDataHelper.GetDungeonTagMaxLevelPropertyKey(gameSetupData.DungeonSetupTag);
            int maxLevel = GlobalManager.GameContext.AccountData.GetProperty(propertyKey);
            _valueText.text = DungeonLevelWidget.FormatFloor(maxLevel, gameSetupData.LastFloor);
        }
    }
}
