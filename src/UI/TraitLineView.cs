/*
 * Fills a name text and a description text from a trait, pushing the trait's description variables
 * into the localization manager as global variables before the text keys are resolved.
 */
using System.Collections.Generic;
using Managers;
using TMPro;
using Traits.TraitBehaviours;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// One run-trait line: name + description. Drives from a <see cref="TraitBehaviour"/> and
    /// localizes at display time so it tracks the runtime language.
    /// </summary>
    public class TraitLineView : MonoBehaviour
    {
        [SerializeField] private TMP_Text _traitName;
        [SerializeField] private TMP_Text _traitDescription;

        public bool SetTrait(TraitBehaviour trait)
        {
            // A null trait, or one with no name, hides the line and returns false, so a caller can
            // tell whether anything is shown.
            if (trait == null || string.IsNullOrEmpty(trait.TraitBehaviourName))
            {
                Hide();
                return false;
            }

            // The list is reused across calls and cleared first, so variables from a previously
            // shown trait don't carry over.
            _descriptionVariables.Clear();
            trait.CollectDescriptionVariables(_descriptionVariables);

            foreach (TraitDescriptionVariable variable in _descriptionVariables)
            {
                // Flag variables go through the flag-value overload and the others through the
                // plain value one.
                if (variable.IsFlag)
                {
                    GlobalManager.LocalizationManager.SetGlobalVariable(variable.Name, variable.FlagValue);
                }
                else
                {
                    GlobalManager.LocalizationManager.SetGlobalVariable(variable.Name, variable.Value);
                }
            }

            SetText(_traitName, trait.TraitBehaviourName);
            SetText(_traitDescription, trait.TraitBehaviourDescription);

            gameObject.SetActive(true);
            return true;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private static void SetText(TMP_Text text, string key)
        {
            if (text == null)
            {
                return;
            }

            // A null or empty key blanks the field instead of being looked up.
            text.text = string.IsNullOrEmpty(key)
                ? string.Empty
                : GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(key);
        }

        private readonly List<TraitDescriptionVariable> _descriptionVariables = new List<TraitDescriptionVariable>();
    }
}
