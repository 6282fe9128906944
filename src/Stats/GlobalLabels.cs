/*
 * Holds the localization keys for stats, resources, entity families, game phases, card tags and
 * card types, set in the Inspector, and serves them through static lookups on a single registered
 * instance. Start copies the keys into enum-keyed dictionaries and only then registers the
 * instance, so any lookup made before that, or when no instance exists, returns an empty string.
 * Stat, phase, card tag and card type lookups translate through per-locale caches, which are
 * dropped when the selected locale changes and rebuilt lazily. Resource and family lookups
 * translate on every call so they can pass an amount.
 */
using System.Collections.Generic;
using Enums;
using Managers;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace Stats
{
    public class GlobalLabels : MonoBehaviour
    {

        /// <summary>
        /// Each key field is copied into a dictionary in Start, so a field left empty maps its enum
        /// value to an empty key.
        /// </summary>
        [SerializeField] private string _HP_BASE;
        [SerializeField] private string _HP_PER_LEVEL;
        [SerializeField] private string _HP_CURRENT;
        [SerializeField] private string _HP_MAX;
        [SerializeField] private string _ARMOR_BASE;
        [SerializeField] private string _ARMOR_PER_LEVEL;
        [SerializeField] private string _ARMOR_CURRENT;
        [SerializeField] private string _ARMOR_MAX;
        [SerializeField] private string _ACTION_POINT_MAX;
        [SerializeField] private string _CURRENT_ACTION_POINT;
        [SerializeField] private string _GOLDEN_KEYS;
        [SerializeField] private string _SILVER_KEYS;
        [SerializeField] private string _IRON_KEYS;
        [SerializeField] private string _DUNGEON_KEYS;
        [SerializeField] private string _GOLD;
        [SerializeField] private string _UNREGISTERED_COINS;
        [SerializeField] private string _WEAPONS;
        [SerializeField] private string _WEAPONS_MAX;
        [SerializeField] private string _KEYS_MAX;
        [SerializeField] private string _RED_CRYSTALS;
        [SerializeField] private string _AZURE_CRYSTALS;
        [SerializeField] private string _GEMS;
        /// <summary>
        /// This key and the sprout card tag key below carry a default in code, while every other
        /// key depends on its serialized value.
        /// </summary>
        [SerializeField] private string _TOME_PAGES = "entity_name_tome_pages";
        [SerializeField] private string _PHASE_DUNGEON_CARD_TURN;
        [SerializeField] private string _PHASE_COMBAT_TURN;
        [SerializeField] private string _PHASE_DUNGEON_TILE_PLACEMENT;
        [SerializeField] private string _PHASE_BLOCKED_EXPLORATION;
        [SerializeField] private string _PHASE_DUNGEON_TILE_INTERACTION;
        [SerializeField] private string _CARD_TAG_COMBO;
        [SerializeField] private string _CARD_TAG_AFFLICTION;
        [SerializeField] private string _CARD_TAG_SNAP;
        [SerializeField] private string _CARD_TAG_SACRIFICE;
        [SerializeField] private string _CARD_TAG_SPROUT = "card_tag_sprout";
        [SerializeField] private string _CARD_TYPE_DUNGEON_TILE;
        [SerializeField] private string _CARD_TYPE_DUNGEON_SPELL;
        [SerializeField] private string _CARD_TYPE_COMBAT_SPELL;
        [SerializeField] private string _CARD_TYPE_PLAYER_SPELL;
        [SerializeField] private string _FAMILY_KEYS;
        [SerializeField] private string _FAMILY_COINS;
        [SerializeField] private string _FAMILY_DOORS;
        [SerializeField] private string _FAMILY_WEAPONS;
        [SerializeField] private string _FAMILY_CREATURES;
        [SerializeField] private string _FAMILY_TRAPS;
        [SerializeField] private string _FAMILY_MATERIALS;
        [SerializeField] private string _FAMILY_ARTIFACTS;
        [SerializeField] private string _FAMILY_CHESTS;
        [SerializeField] private string _FAMILY_QUEST_ITEMS;

        /// <summary>
        /// The key maps are filled once in Start. The matching translated maps are caches built
        /// from them on first use and cleared when the locale changes.
        /// </summary>
        private Dictionary<StatID, string> _statLabels;
        private Dictionary<StatID, string> _translatedStatLabels;
        private Dictionary<ResourceTypeEnum, string> _resourceLabels;
        private Dictionary<ResourceTypeEnum, string> _translatedResourceLabels;
        private Dictionary<EntityFamilyTypeEnum, string> _entityFamilyLabels;
        private Dictionary<GamePhaseEnum, string> _gamePhasesLabels;
        private Dictionary<GamePhaseEnum, string> _translatedGamePhasesLabels;
        private Dictionary<CardTagEnum, string> _cardTagLabels;
        private Dictionary<CardTagEnum, string> _translatedCardTagLabels;
        private Dictionary<CardTypeEnum, string> _cardTypeLabels;
        private Dictionary<CardTypeEnum, string> _translatedCardTypeLabels;
        /// <summary>
        /// The locale the translated caches were built for, compared with the selected locale on
        /// each cached lookup.
        /// </summary>
        private Locale _translatedLocale;

        /// <summary>
        /// Registered by the first instance to finish Start, and every static lookup reads through
        /// it.
        /// </summary>
        private static GlobalLabels _instance;

        public void Start()
        {
            // A later instance logs an error and stays unregistered, leaving its own dictionaries
            // unbuilt, while the first instance keeps serving all lookups.
            if (_instance != null)
            {
                Debug.LogError("Multiple instances of StatLabel detected. Only one instance is allowed.");
                return;
            }

            // A duplicate key in any of these collection initializers would throw, so each enum
            // value may appear only once per table.
            _statLabels = new Dictionary<StatID, string>
            {
                { StatID.HP_BASE, _HP_BASE },
                { StatID.HP_PER_LEVEL, _HP_PER_LEVEL },
                { StatID.HP_CURRENT, _HP_CURRENT },
                { StatID.HP_MAX, _HP_MAX },
                { StatID.ARMOR_BASE, _ARMOR_BASE },
                { StatID.ARMOR_PER_LEVEL, _ARMOR_PER_LEVEL },
                { StatID.ARMOR_CURRENT, _ARMOR_CURRENT },
                { StatID.ARMOR_MAX, _ARMOR_MAX },
                { StatID.ACTION_POINT_MAX, _ACTION_POINT_MAX },
                { StatID.CURRENT_ACTION_POINT, _CURRENT_ACTION_POINT },
                { StatID.WEAPONS_MAX, _WEAPONS_MAX },
                { StatID.KEYS_MAX, _KEYS_MAX }
            };

            _resourceLabels = new Dictionary<ResourceTypeEnum, string>
            {
                { ResourceTypeEnum.GOLD, _GOLD },
                { ResourceTypeEnum.UNREGISTERED_COINS, _UNREGISTERED_COINS },
                { ResourceTypeEnum.GOLDEN_KEYS, _GOLDEN_KEYS },
                { ResourceTypeEnum.SILVER_KEYS, _SILVER_KEYS },
                { ResourceTypeEnum.IRON_KEYS, _IRON_KEYS },
                { ResourceTypeEnum.DUNGEON_KEYS, _DUNGEON_KEYS },
                { ResourceTypeEnum.WEAPONS, _WEAPONS },
                { ResourceTypeEnum.RED_CRYSTALS, _RED_CRYSTALS },
                { ResourceTypeEnum.AZURE_CRYSTALS, _AZURE_CRYSTALS },
                { ResourceTypeEnum.GEMS, _GEMS },
                { ResourceTypeEnum.TOME_PAGES, _TOME_PAGES },
            };

            _gamePhasesLabels = new Dictionary<GamePhaseEnum, string>
            {
                { GamePhaseEnum.DUNGEON_CARD_TURN, _PHASE_DUNGEON_CARD_TURN },
                { GamePhaseEnum.COMBAT_TURN, _PHASE_COMBAT_TURN },
                { GamePhaseEnum.DUNGEON_TILE_PLACEMENT, _PHASE_DUNGEON_TILE_PLACEMENT },
                { GamePhaseEnum.BLOCKED_EXPLORATION, _PHASE_BLOCKED_EXPLORATION },
                { GamePhaseEnum.DUNGEON_TILE_INTERACTION, _PHASE_DUNGEON_TILE_INTERACTION }
            };

            _cardTagLabels = new Dictionary<CardTagEnum, string>
            {
                { CardTagEnum.COMBO, _CARD_TAG_COMBO },
                { CardTagEnum.AFFLICTION, _CARD_TAG_AFFLICTION },
                { CardTagEnum.SNAP, _CARD_TAG_SNAP },
                { CardTagEnum.SACRIFICE, _CARD_TAG_SACRIFICE},
                { CardTagEnum.SPROUT, _CARD_TAG_SPROUT }
            };

            _cardTypeLabels = new Dictionary<CardTypeEnum, string>
            {
                { CardTypeEnum.DUNGEON_TILE, _CARD_TYPE_DUNGEON_TILE},
                { CardTypeEnum.DUNGEON_SPELL, _CARD_TYPE_DUNGEON_SPELL },
                { CardTypeEnum.COMBAT_SPELL, _CARD_TYPE_COMBAT_SPELL},
                { CardTypeEnum.PLAYER_SPELL, _CARD_TYPE_PLAYER_SPELL}
            };

            _entityFamilyLabels = new Dictionary<EntityFamilyTypeEnum, string>
            {
                { EntityFamilyTypeEnum.KEYS, _FAMILY_KEYS },
                { EntityFamilyTypeEnum.COINS, _FAMILY_COINS },
                { EntityFamilyTypeEnum.DOORS, _FAMILY_DOORS },
                { EntityFamilyTypeEnum.WEAPONS, _FAMILY_WEAPONS },
                { EntityFamilyTypeEnum.CREATURES, _FAMILY_CREATURES },
                { EntityFamilyTypeEnum.TRAPS, _FAMILY_TRAPS },
                { EntityFamilyTypeEnum.MATERIALS, _FAMILY_MATERIALS },
                { EntityFamilyTypeEnum.ARTIFACTS, _FAMILY_ARTIFACTS },
                { EntityFamilyTypeEnum.CHESTS, _FAMILY_CHESTS },
                { EntityFamilyTypeEnum.QUEST_ITEMS, _FAMILY_QUEST_ITEMS }
            };

            // Set only after every table is built, so if building throws, the instance stays
            // unregistered and lookups keep returning empty strings.
            _instance = this;
        }

        /// <summary>
        /// Returns the raw key, not translated text. A stat with no entry returns an empty string
        /// without the warning that the resource and family lookups log.
        /// </summary>
        public static string GetLabel(StatID statID)
        {
            if (_instance == null)
            {
                return string.Empty;
            }

            if (_instance._statLabels != null && _instance._statLabels.TryGetValue(statID, out var label))
            {
                return label;
            }

            return string.Empty;
        }

        /// <summary>
        /// The first call after a locale change translates every stat key at once and caches the
        /// results, so later calls are plain dictionary reads. A stat missing from the key table
        /// yields an empty string.
        /// </summary>
        public static string GetTranslatedLabel(StatID statID)
        {
            if (_instance == null)
            {
                return string.Empty;
            }

            // Must run before the ??= below, or a cache built for the previous locale would be
            // reused.
            DropTranslationsOfAnotherLocale();
            _instance._translatedStatLabels ??= BuildTranslatedCache(_instance._statLabels);

            return _instance._translatedStatLabels.TryGetValue(statID, out var translated) ? translated : string.Empty;
        }

        public static string GetLabel(ResourceTypeEnum resourceID)
        {
            if (_instance == null)
            {
                return string.Empty;
            }

            if (_instance._resourceLabels != null && _instance._resourceLabels.TryGetValue(resourceID, out var label))
            {
                return label;
            }

            // A missing resource is logged but still returns an empty key.
            Debug.LogWarning($"Label not found for resource ID: {resourceID}");
            return string.Empty;
        }

        /// <summary>
        /// Translated on every call rather than cached, since the amount is passed through to the
        /// localization manager and the text may depend on it.
        /// </summary>
        public static string GetTranslatedLabel(ResourceTypeEnum resourceID, int amount = 1)
        {
            if (_instance == null)
            {
                return string.Empty;
            }

            var label = GetLabel(resourceID);
            // An empty key from a missing resource is still handed to the localization manager.
            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(label, amount);
        }

        public static string GetLabel(EntityFamilyTypeEnum entityFamily)
        {
            if (_instance == null)
            {
                return string.Empty;
            }

            if (_instance._entityFamilyLabels != null && _instance._entityFamilyLabels.TryGetValue(entityFamily, out var label))
            {
                return label;
            }

            Debug.LogWarning($"Label not found for entity family: {entityFamily}");
            return string.Empty;
        }

        /// <summary>
        /// Works like the resource version: a key lookup that warns when the key is missing, then
        /// an uncached translation with the amount.
        /// </summary>
        public static string GetTranslatedLabel(EntityFamilyTypeEnum entityFamily, int amount = 1)
        {
            if (_instance == null)
            {
                return string.Empty;
            }

            var label = GetLabel(entityFamily);
            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(label, amount);
        }

        /// <summary>
        /// Cached like the stat lookup, and a phase without a key yields an empty string.
        /// </summary>
        public static string GetTranslatedLabel(GamePhaseEnum gamePhase)
        {
            if (_instance == null)
            {
                return string.Empty;
            }

            DropTranslationsOfAnotherLocale();
            _instance._translatedGamePhasesLabels ??= BuildTranslatedCache(_instance._gamePhasesLabels);

            return _instance._translatedGamePhasesLabels.TryGetValue(gamePhase, out var translated) ? translated : string.Empty;
        }

        /// <summary>
        /// Cached like the stat lookup, in its own per-locale dictionary.
        /// </summary>
        public static string GetTranslatedLabel(CardTypeEnum cardType)
        {
            if (_instance == null)
            {
                return string.Empty;
            }

            DropTranslationsOfAnotherLocale();
            _instance._translatedCardTypeLabels ??= BuildTranslatedCache(_instance._cardTypeLabels);

            return _instance._translatedCardTypeLabels.TryGetValue(cardType, out var translated) ? translated : string.Empty;
        }

        /// <summary>
        /// Cached like the stat lookup, and the sprout tag falls back on the key set in code.
        /// </summary>
        public static string GetTranslatedLabel(CardTagEnum cardTag)
        {
            if (_instance == null)
            {
                return string.Empty;
            }

            DropTranslationsOfAnotherLocale();
            _instance._translatedCardTagLabels ??= BuildTranslatedCache(_instance._cardTagLabels);

            return _instance._translatedCardTagLabels.TryGetValue(cardTag, out var translated) ? translated : string.Empty;
        }

        /// <summary>
        /// Compares the selected locale with the one the caches were built for. On a change it
        /// records the new locale and clears all four translated caches, and each caller's ??= then
        /// rebuilds only its own cache. For example, switching locale and then asking for a card
        /// tag rebuilds just the tag cache, and the stat cache stays null until a stat label is
        /// requested.
        /// </summary>
        private static void DropTranslationsOfAnotherLocale()
        {
            var currentLocale = LocalizationSettings.SelectedLocale;
            if (currentLocale == _instance._translatedLocale)
            {
                return;
            }

            _instance._translatedLocale = currentLocale;
            _instance._translatedStatLabels = null;
            _instance._translatedGamePhasesLabels = null;
            _instance._translatedCardTagLabels = null;
            _instance._translatedCardTypeLabels = null;
        }

        /// <summary>
        /// Translates every key in the table once. A null table gives an empty cache, so lookups
        /// just miss.
        /// </summary>
        private static Dictionary<TEnum, string> BuildTranslatedCache<TEnum>(Dictionary<TEnum, string> labels)
        {
            var translatedLabels = new Dictionary<TEnum, string>();
            if (labels == null)
            {
                return translatedLabels;
            }

            foreach (var labelEntry in labels)
            {
                translatedLabels[labelEntry.Key] = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(labelEntry.Value);
            }

            return translatedLabels;
        }
    }
}
