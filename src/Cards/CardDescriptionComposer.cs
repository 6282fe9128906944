/*
 * Composition first sets localization global variables, from the definition's description variable
 * and, for upgradable cards, from its card parameters, then looks up the localized body so those
 * values can be substituted. The body then gains an optional bold live suffix and one line per
 * resolved upgrade level, and is prefixed with an Exhaust label and a joined tag list in the tag
 * font. Separate helpers build keyword explanation text, one paragraph per keyword.
 */
using Cards.Upgrades;
using Enums;
using System;
using System.Collections.Generic;
using Managers;
using Stats;

namespace Cards
{
    // Builds the description string shown on cards and shelf tooltips:
    // the card's body text with its live value filled in, formatted with
    // its keyword tags. Kept out of both so UI always matches gameplay values.
    public static class CardDescriptionComposer
    {
        // Loc-table keys. One label and one definition per keyword.
        public const string ExhaustLabelKey = "card_exhaust";
        public const string ExhaustDescriptionKey = "card_tag_description_exhaust";
        public const string TagDescriptionKeyPrefix = "card_tag_description_";
        public const string KeywordTooltipTitleKey = "card_tag_tooltip_title";

        public static string TagDescriptionKey(CardTagEnum tag) =>
            TagDescriptionKeyPrefix + tag.ToString().ToLowerInvariant();

        public static string Compose(CardDefinition definition) => Compose(definition, true);

        public static string ComposeWithBaseValue(CardDefinition definition) => Compose(definition, false);

        private static string Compose(CardDefinition definition, bool useLiveValue)
        {
            // The flag is passed through, so the definition decides whether it reports a live or a
            // base number.
            bool hasLiveDescriptionVariable =
                definition.TryGetDescriptionVariable(useLiveValue, out CardDescriptionVariable descriptionVariable);
            if (hasLiveDescriptionVariable)
            {
                // Set before the lookup below, since the localized body reads the value from this
                // global variable.
                GlobalManager.LocalizationManager.SetGlobalVariable(descriptionVariable.Name, descriptionVariable.Value);
            }

            SetParameterVariables(definition);

            string mainDescriptionText = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(definition.Description);

            // The suffix needs both a live composition and a variable, so base-value text never
            // shows it.
            if (useLiveValue && hasLiveDescriptionVariable && !string.IsNullOrEmpty(definition.LiveDescriptionSuffix))
            {
                mainDescriptionText += $"\n<b>{GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(definition.LiveDescriptionSuffix)}</b>";
            }

            mainDescriptionText += ComposeLevelLines(definition);

            var tagLabels = new List<string>();
            // Flags are tested in enum order, so labels follow declaration order; empty labels are
            // dropped.
            foreach (CardTagEnum tag in Enum.GetValues(typeof(CardTagEnum)))
            {
                if (!definition.CardTag.HasFlag(tag)) continue;

                string label = GlobalLabels.GetTranslatedLabel(tag);
                if (!string.IsNullOrEmpty(label)) tagLabels.Add(label);
            }

            // Final order is Exhaust label, tag list, body: with Exhaust and tags A and B the text
            // starts with "Exhaust. " then "A. B: ", each in bold small caps.
            return FormatExhaustPrefix(definition.Exhaust
                       ? GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(ExhaustLabelKey)
                       : string.Empty)
                   + FormatTagPrefix(tagLabels)
                + mainDescriptionText;
        }

        private static void SetParameterVariables(CardDefinition definition)
        {
            // Cards without upgrade levels set no parameter variables.
            if (definition.MaxUpgradeLevel == 0) return;

            foreach (CardParameters.Parameter parameter in CardParameters.OfCard(definition))
            {
                GlobalManager.LocalizationManager.SetGlobalVariable(
                    CardParameters.VariableName(parameter.Name),
                    parameter.Value);
            }
        }

        private static string ComposeLevelLines(CardDefinition definition)
        {
            string lines = string.Empty;

            // ResolvedLevel 2 appends the lines of levels 1 and 2, each on a new line; levels
            // without a key or past the list add nothing.
            for (int level = 1; level <= definition.ResolvedLevel; level++)
            {
                string descriptionLineKey = definition.GetUpgradeLevel(level)?.DescriptionLineKey;
                if (string.IsNullOrEmpty(descriptionLineKey)) continue;

                lines += "\n" + GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(descriptionLineKey);
            }

            return lines;
        }

        public static string FormatExhaustPrefix(string exhaustLabel)
        {
            if (string.IsNullOrEmpty(exhaustLabel)) return string.Empty;

            return "<b><smallcaps><font=\"CardDescriptionTags\">"
                   + $"{exhaustLabel}."
                   + "</font></smallcaps></b> ";
        }

        // The tag list inside the card text, ahead of the card's own description.
        public static string FormatTagPrefix(IReadOnlyList<string> tagLabels)
        {
            // Null or empty input yields no prefix, so an untagged card starts with its body.
            if (tagLabels == null || tagLabels.Count == 0) return string.Empty;

            return "<b><smallcaps><font=\"CardDescriptionTags\">"
                   + string.Join(". ", tagLabels)
                   + "</font></smallcaps></b>: ";
        }

        /// <summary>
        /// True when Exhaust is set or any tag bit is set.
        /// </summary>
        public static bool HasKeywords(CardDefinition definition) =>
            definition.Exhaust || definition.CardTag != default(CardTagEnum);

        // The keyword tags and Exhaust, each with its shared description.
        public static string ComposeKeywordExplanations(CardDefinition definition)
        {
            var localization = GlobalManager.LocalizationManager;
            var explanations = new List<string>();

            if (definition.Exhaust)
                explanations.Add(FormatKeywordExplanation(
                    localization.GetLocalizedStringOrDefault(ExhaustLabelKey),
                    localization.GetLocalizedStringOrDefault(ExhaustDescriptionKey)));

            foreach (CardTagEnum tag in Enum.GetValues(typeof(CardTagEnum)))
            {
                // NONE is skipped, so only real tags get an explanation.
                if (tag == CardTagEnum.NONE || !definition.CardTag.HasFlag(tag)) continue;

                explanations.Add(FormatKeywordExplanation(
                    GlobalLabels.GetTranslatedLabel(tag),
                    localization.GetLocalizedStringOrDefault(TagDescriptionKey(tag))));
            }

            // Explanations are separated by a blank line; a card without keywords gets an empty
            // string.
            return string.Join("\n\n", explanations);
        }

        public static string FormatKeywordExplanation(string keywordLabel, string description)
        {
            return $"<b>{keywordLabel}</b>: {description}";
        }
    }
}
