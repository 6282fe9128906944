/*
 * Smart-format source that handles selectors starting with "resolve" by looking up the remainder
 * as a localization key; for example "resolve_Title", "resolve:Title" and "resolveTitle" all look
 * up "Title".
 */
using System;
using Managers;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.Core.Extensions;

namespace UI.Localizzation
{
    [Serializable]
    public class ResolveSource : ISource
    {
        private const string Prefix = "resolve";

        public bool TryEvaluateSelector(ISelectorInfo selector)
        {
            string selectorText = selector.SelectorText;
            if (!selectorText.StartsWith(Prefix))
            {
                // Returning false lets the formatter try its other sources for this selector.
                return false;
            }
            string key = selectorText.Substring(Prefix.Length).TrimStart('_', ':');
            selector.Result = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(key, 0);
            return true;
        }
    }
}
