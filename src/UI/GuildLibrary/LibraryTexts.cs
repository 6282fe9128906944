using System.Collections.Generic;
using Cards;
using Cards.Shelves;
using Cards.Shelves.Conditions;
using Enums;
using Heroes;
using Managers;

namespace UI.GuildLibrary
{
    /// <summary>
    /// Phrasing shared by the Library screens.
    /// </summary>
    public static class LibraryTexts
    {
        public const string Tab = "ui_guild_library"; // Guild (common) library
        public const string TabResearch = "ui_library_tab_research"; // Hero library, create card tab
        public const string TabUpgrade = "ui_library_tab_upgrade"; // Hero library, upgrade card tab

        public const string ShelvesTitle = "ui_library_shelves_title"; // "Shelves"
        public const string OwnedCardsTitle = "ui_library_owned_cards_title"; // "Already in your collection"

        public const string Guild = "ui_library_guild"; // "the Guild"

        public const string ShelfProgress = "ui_library_shelf_progress"; // "{current_amount}/{tot_amount} ({missing_amount} to discover)"
        public const string ShelfCompleted = "ui_library_shelf_completed"; // "{tot_amount}/{tot_amount} — shelf completed"
        public const string ShelfNoCards = "ui_library_shelf_no_cards"; // "no cards for {entity_name}"

        public const string CardsOf = "ui_library_cards_of"; // "Cards of {entity_name}"

        // Random research
        public const string RandomTitle = "ui_library_random_title";
        public const string RandomDescription = "ui_library_random_description";
        public const string RandomRemaining = "ui_library_random_remaining";
        public const string ShelfCompletedLabel = "ui_library_shelf_completed_label"; // "Shelf completed"
        public const string ResearchButton = "ui_library_research_button"; // "Study"
        public const string RandomConfirm = "ui_library_random_confirm"; // "Give {tot_amount} action point(s) for this random research?"
        public const string TargetedConfirm = "ui_library_targeted_confirm"; // "Give {tot_amount} action point(s) to discover another copy of {entity_name}?"
        public const string TargetedConfirmTitle = "ui_library_targeted_confirm_title";

        // Targeted research: one card at a time
        public const string TargetedTitle = "ui_library_targeted_title";
        public const string TargetedDescription = "ui_library_targeted_description";
        public const string TargetedSubtitle = "ui_library_targeted_subtitle";
        public const string StudyButton = "ui_library_study_button"; // "Study"
        public const string OnlyToDiscover = "ui_library_only_to_discover"; // "only the cards to discover"        
        public const string StudyRequirements = "ui_library_study_requirements"; // "{missing_amount} needed to study"
        public const string DeckLimit = "ui_library_deck_limit"; // "{current_amount}/{tot_amount} in the deck"
        public const string ApCost = "ui_library_ap_cost"; // "{missing_amount} action point(s)"

        public const string UpgradeMax = "ui_library_upgrade_max"; // "max upgrade"
        public const string UpgradeUpgradable = "ui_library_upgrade_upgradable"; // "to be upgraded"
        public const string UpgradeCurrent = "ui_library_upgrade_current"; // "card currently in the deck:"
        public const string UpgradeUpgraded = "ui_library_upgrade_upgraded"; // "card resulting from the upgrade:"
        public const string UpgradeMissingIngredients = "ui_library_upgrade_missing_ingredients"; // a required ingredient is missing to upgrade
        public const string UpgradeMissingRequirements = "ui_library_upgrade_missing_requirements"; // a study requirement is missing to upgrade
        public const string UpgradeAtMax = "ui_library_upgrade_at_max"; // the card reached its maximum upgrade level
        public const string UpgradeNotUpgradable = "ui_library_upgrade_not_upgradable"; // the card has no upgrade to research

        // Upgrade tab: the left column. Differences, then cost. Research requirements and
        // action points go under the card preview, as the create tab shows them.
        public const string UpgradeDifferencesTitle = "ui_library_upgrade_differences_title"; // "differences"
        public const string UpgradeNoDifferences = "ui_library_upgrade_no_differences"; // "(no differences flagged)"
        public const string UpgradeCostTitle = "ui_library_upgrade_cost_title"; // "cost"
        public const string UpgradeRequirementsTitle = "ui_library_upgrade_requirements_title"; // "to be upgraded"
        public const string UpgradeButton = "ui_library_upgrade_button"; // "Upgrade"
        public const string UpgradeLevel = "ui_library_upgrade_level"; // "{current_amount}/{tot_amount}"
        public const string UpgradeEmpty = "ui_library_upgrade_empty"; // "No cards of {entity_name} to upgrade yet"
        public const string UpgradeNoneUpgradable = "ui_library_upgrade_none_upgradable"; // "Every card of {entity_name} reached its maximum upgrade"
        public const string UpgradeDifference = "ui_library_upgrade_difference"; // "{missing_amount} {entity_name}"

        // Discovered cards window
        public const string DiscoveredHeader = "ui_library_discovered_header"; // "You discovered {tot_amount} new cards:"
        public const string DiscoveredTitle = "ui_library_discovered_title"; // "New discovered cards"
        public const string DiscoveredRoster = "ui_library_discovered_roster"; // "Roster/Cards of {entity_name}"
        public const string DiscoveredProgress = "ui_library_discovered_progress"; // "review your {entity_name}:"

        // The help text's continue button, the one that reopens the shelf list.
        public const string Continue = "ui_library_continue"; // "Continue"

        // The discovered-card window buttons that leave the library for a screen of the guild.
        public const string GoToDeck = "ui_library_go_to_deck"; // "Go to decks"
        public const string GoToLibrary = "ui_library_go_to_library"; // "Go to library"

        /// <summary>A plain text.</summary>
        public static string Get(string key)
        {
            // The trailing number is the count passed for plural forms; a plain text uses 0.
            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(key, 0);
        }

        /// <summary>A text that names something: the hero, a card.</summary>
        public static string Get(string key, string name)
        {
            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(key, "entity_name", name, 0);
        }

        /// <summary>A total, the shelf's, a rule's, or the player's copies of a card.</summary>
        public static string Get(string key, int total)
        {
            // The total fills {tot_amount} and is also the count that picks the plural form.
            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(key, "tot_amount", total, total);
        }

        /// <summary>A reached level and its max, a rule's, or the player's copies of a card.</summary>
        public static string Get(string key, int current, int total, int missing = 0, string name = null)
        {
            var localizationManager = GlobalManager.LocalizationManager;
            localizationManager.SetGlobalVariable("current_amount", current);
            localizationManager.SetGlobalVariable("tot_amount", total);
            localizationManager.SetGlobalVariable("missing_amount", missing);
            if (name != null)
            {
                localizationManager.SetGlobalVariable("entity_name", name);
            }
            // The missing amount is the count that picks the plural form.
            return localizationManager.GetLocalizedStringOrDefault(key, missing);
        }

        /// <summary>The shelf's name for the crafter.</summary>
        public static string ShelfName(LibraryShelfDefinition shelf)
        {
            return shelf != null ? Get(shelf.NameKey) : string.Empty;
        }

        /// <summary>The hero's name for the crafter, "the Guild" is the common shelves' owner.</summary>
        public static string HeroName(HeroId heroId)
        {
            // Common shelves belong to the Guild, not to a hero.
            if (heroId == HeroId.COMMON)
            {
                return Get(Guild);
            }

            Dictionary<HeroId, HeroDefinition> heroDefinitions = HeroManager.GetHeroDefinitions();
            if (heroDefinitions != null
                && heroDefinitions.TryGetValue(heroId, out HeroDefinition definition))
            {
                return Get(definition.NameLabel);
            }

            // A hero with no definition falls back to its enum name rather than failing.
            return heroId.ToString();
        }

        /// <summary>The progress of filling the shelf, in cards.</summary>
        public static string Progress(LibraryShelfDefinition shelf, HeroId heroId)
        {
            var (discovered, total) = CardLibrary.GetProgress(shelf, heroId);
            // A shelf holding no cards for this hero says so instead of showing 0/0.
            if (total == 0)
            {
                return Get(ShelfNoCards, HeroName(heroId));
            }

            // E.g. 4 discovered of 10 reads 4/10 with 6 to discover; at 10 of 10 the completed
            // text is used, and more than the total also counts as complete.
            return Get(
                discovered >= total ? ShelfCompleted : ShelfProgress,
                discovered, total, total - discovered);
        }

        /// <summary>What the shelf asks before opening, one line per condition.</summary>
        public static List<string> ConditionLines(LibraryShelfDefinition shelf)
        {
            var lines = new List<string>();
            if (shelf == null)
            {
                return lines;
            }

            // Null conditions are skipped; an empty list gives an empty text on the locked slot.
            foreach (var condition in shelf.UnlockConditions)
            {
                if (condition != null)
                {
                    lines.Add(condition.Describe());
                }
            }
            return lines;
        }
    }
}
