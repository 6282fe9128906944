/*
 * Shows the player's amount of one resource type, re-read every frame, and blanks the text while
 * no player instance exists.
 */
using Enums;
using Managers;
using TMPro;
using UnityEngine;

namespace UI
{
    public class ResourceWidget : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _resourceValueText;

        [SerializeField]
        private ResourceTypeEnum _resourceType;

        private void Update()
        {
            if (GlobalManager.GameContext.PlayerInstance == null)
            {
                _resourceValueText.text = string.Empty;
                return;
            }

            _resourceValueText.text = GlobalManager.GameContext.PlayerInstance.GetResource(_resourceType).ToString();
        }
    }
}
