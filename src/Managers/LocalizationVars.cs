namespace Managers
{
    /// <summary>
    /// Localization placeholder variable names.
    /// Keep here for compile-time safety when using constants - @{VAR}.
    /// </summary>
    public static class LocalizationVars
    {
        // For ITEM name translations, there is a related POPUP message.
        public const string MISSING_AMOUNT = "missing_amount";

        /// <summary>
        /// The message key and the variables that fill it for an item pickup popup.
        /// </summary>
        public const string PICKUP_MSG = "popup_pickup";
        public const string PICKED_ITEM = "picked_item";
        public const string PICKED_AMOUNT = "picked_amount";

        /// <summary>
        /// Placeholder names filled into text at runtime; changing a value breaks any text that
        /// uses the old name.
        /// </summary>
        public const string PLURAL = "plural";
        public const string ENTITY_NAME = "entity_name";
        public const string CURRENT_AMOUNT = "current_amount";
        public const string TOT_AMOUNT = "tot_amount";

        /// <summary>
        /// Key of the message shown when the deck reaches its limit.
        /// </summary>
        public const string DECK_LIMIT_MSG = "ui_deck_limit";

        public const string PAGE = "ui_page";

        public const string BUFF_ROUND_COUNTER = "tooltip_buff_round_counter";

        /// <summary>
        /// Placeholder for the damage figure in spell text.
        /// </summary>
        public const string SPELL_DAMAGE = "spell_damage";

        // Trait payload — mirrors the spell effect-param contract.
        public const string TRAIT_AMOUNT = "trait_amount";
        /// <summary>
        /// Names must match the spell effect-param names so trait text resolves the same
        /// placeholders.
        /// </summary>
        public const string TRAIT_MINIMUM = "trait_minimum";
        public const string TRAIT_ON_DEATH = "trait_on_death";
    }
}
