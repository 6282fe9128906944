/*
 * On each physics tick, writes the account's recorded maximum depth for the dungeon shown by the
 * linked info controller, read from a property keyed by that dungeon's setup tag. Without a
 * controller or setup data, the text is left unchanged.
 */
using Helpers;
using Managers;
using TMPro;
using UnityEngine;

namespace UI
{
    public class MaxExploredDeepWidget : MonoBehaviour
    {
        [SerializeField] private TMP_Text _valueText;
        [SerializeField] private DungeonInfoController _dungeonInfoController;

        private void FixedUpdate()
        {
            UpdateValue();
        }

        private void UpdateValue()
        {
            if (_dungeonInfoController == null || _dungeonInfoController.GameSetupData == null)
            {
                return;
            }

            string propertyKey = AccountDataHelper.GetDungeonTagMaxDeepPropertyKey(_dungeonInfoController.GameSetupData.DungeonSetupTag);
            _valueText.text = GlobalManager.GameContext.AccountData.GetProperty(propertyKey).ToString();
        }
    }
}
