/*
 * Asset that stores one backlight colour per entity family as public fields that can be edited in
 * the Inspector, and turns a family value into its colour through GetColor.
 */
using Enums;
using UnityEngine;

namespace Visual
{
    /// <summary>
    /// Which colour each entity family gets its equipment-backlight panel drawn in.
    /// </summary>
    [CreateAssetMenu(menuName = "DcgAssets/EntityFamilyPalette")]
    public class EntityFamilyPalette : ScriptableObject
    {
        /// <summary>
        /// These initializers only fill a newly created or reset asset. An existing asset keeps its
        /// serialized colours, so changing a default here does not recolour it.
        /// </summary>
        [Tooltip("Keys - pale brass.")]
        public Color KeysColor = new Color(0.96f, 0.91f, 0.78f);

        [Tooltip("Coins - pale gold, a touch more yellow than the keys.")]
        public Color CoinsColor = new Color(0.96f, 0.92f, 0.70f);

        [Tooltip("Doors - stone grey.")]
        public Color DoorsColor = new Color(0.88f, 0.90f, 0.96f);

        [Tooltip("Weapons - steel.")]
        public Color WeaponsColor = new Color(0.80f, 0.87f, 0.96f);

        [Tooltip("Creatures - blood red.")]
        public Color CreaturesColor = new Color(0.96f, 0.73f, 0.72f);

        [Tooltip("Traps - amber.")]
        public Color TrapsColor = new Color(0.95f, 0.87f, 0.74f);

        [Tooltip("Materials - teal.")]
        public Color MaterialsColor = new Color(0.72f, 0.96f, 0.94f);

        [Tooltip("Artifacts - pale orange, the hue of the Artifact quality, paler than it.")]
        public Color ArtifactsColor = new Color(0.97f, 0.82f, 0.70f);

        [Tooltip("Chests - light wood, greyer than the artifacts.")]
        public Color ChestsColor = new Color(0.94f, 0.88f, 0.80f);

        [Tooltip("Quest items - violet.")]
        public Color QuestItemsColor = new Color(0.84f, 0.72f, 0.96f);

        [Tooltip("The colour a family this palette does not know is drawn in - a member " +
            "added to the enum and not to this asset.")]
        public Color UnknownFamilyColor = new Color(0.90f, 0.90f, 0.90f);

        /// <summary>
        /// Each listed family returns its own field. A family with no case here, such as one added
        /// to the enum later, falls to UnknownFamilyColor instead of throwing, so a missing entry
        /// shows up only as that colour.
        /// </summary>
        public Color GetColor(EntityFamilyTypeEnum family)
        {
            switch (family)
            {
                case EntityFamilyTypeEnum.KEYS:         return KeysColor;
                case EntityFamilyTypeEnum.COINS:        return CoinsColor;
                case EntityFamilyTypeEnum.DOORS:        return DoorsColor;
                case EntityFamilyTypeEnum.WEAPONS:      return WeaponsColor;
                case EntityFamilyTypeEnum.CREATURES:    return CreaturesColor;
                case EntityFamilyTypeEnum.TRAPS:        return TrapsColor;
                case EntityFamilyTypeEnum.MATERIALS:    return MaterialsColor;
                case EntityFamilyTypeEnum.ARTIFACTS:    return ArtifactsColor;
                case EntityFamilyTypeEnum.CHESTS:       return ChestsColor;
                case EntityFamilyTypeEnum.QUEST_ITEMS:  return QuestItemsColor;
                // Also reached by any integer cast to the enum that matches no member.
                default:                                return UnknownFamilyColor;
            }
        }
    }
}
