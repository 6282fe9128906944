/*
 * On each enable, unlocks a button only when every requirement pack reports achieved. Otherwise it
 * locks the button and shows a marker object. If that marker carries a generic tooltip adapter, it
 * fills the tooltip with a localized title and each pack's requirement descriptions. An empty pack
 * list leaves everything as it is.
 */
using System.Collections.Generic;
using Managers;
using Quests;
using UI.Tooltip;
using UnityEngine;
using UnityEngine.UI;


namespace UI
{
    public class EnabledOnRequirementsAchived : MonoBehaviour
    {
        [SerializeField] private List<RequirementPack> _requirementPackList = new();
        [SerializeField] private Button _buttonToEnable;
        [SerializeField] private GameObject _enableOnRequirementsNotAchieved;

        [SerializeField] private string _tooltipTitleLabel;


        void OnEnable()
        {
            if (_requirementPackList.Count == 0)
            {
                return;
            }

            bool allRequirementsAchieved = true;
            foreach (RequirementPack requirementPack in _requirementPackList)
            {
                // Stops at the first pack that is not achieved; later packs are not checked.
                if (!requirementPack.Achived())
                {
                    allRequirementsAchieved = false;
                    break;
                }
            }

            if (allRequirementsAchieved)
            {
                _buttonToEnable.interactable = true;
                _enableOnRequirementsNotAchieved.SetActive(false);
                return;
            }

            _buttonToEnable.interactable = false;
            _enableOnRequirementsNotAchieved.SetActive(true);

            if (_enableOnRequirementsNotAchieved.TryGetComponent(out TooltipDataAdapterGeneric tooltipDataAdapterGeneric))
            {
                PopulateTooltip(tooltipDataAdapterGeneric);
            }
        }


        private void PopulateTooltip(TooltipDataAdapterGeneric tooltipDataAdapterGeneric)
        {
            string values = "";

            foreach (RequirementPack requirementPack in _requirementPackList)
            {
                // Each pack adds its descriptions as dash-prefixed lines, so descriptions "A" and
                // "B" give "- A\n- B\n". Every pack is listed, achieved ones included.
                values += "- " + string.Join("\n- ", requirementPack.GetDescriptions()) + "\n";
            }

            tooltipDataAdapterGeneric.SetText(GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_tooltipTitleLabel), values);
        }
    }
}
