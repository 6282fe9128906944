/*
 * Holds the values a buff is initialized from: duration and primary amount, which are card
 * parameters, two uniqueness tags and a feature bit mask. It is normally a serialized component,
 * while CreateRuntime builds a hidden, unsaved instance from raw values when a snapshot is
 * restored.
 */
using Cards.Upgrades;
using UnityEngine;

namespace Buffs
{
    public class BuffSetupData : MonoBehaviour
    {
        [SerializeField]
        [CardParameter("duration", "ui_card_parameter_duration")]
        int _duration;

        [SerializeField]
        [CardParameter("buff_amount", "ui_card_parameter_buff_amount")]
        int _primaryAmount;

        [SerializeField]
        string _dungeonUniqueTag = "";

        [SerializeField]
        string _targetUniqueTag = "";

        /// <summary>
        /// Not serialized, so it starts at 0 and is set only through EnableFeature or
        /// CreateRuntime.
        /// </summary>
        int _features = 0; // Enums.CardFeature bit mask

        public int Duration { get { return _duration; } }
        public int PrimaryAmount { get { return _primaryAmount; } }
        public string DungeonUniqueTag { get { return _dungeonUniqueTag; } }
        public string TargetUniqueTag { get { return _targetUniqueTag; } }
        public int Features { get { return _features; } }

        public void EnableFeature(Enums.CardFeature feature) { _features |= FeatureBit(feature); }
        /// <summary>
        /// NONE maps to no bit; any other feature maps to the bit at its enum value, so a value of
        /// 3 gives 8 (1 &lt;&lt; 3). An int mask holds at most 32 such bits.
        /// </summary>
        public static int FeatureBit(Enums.CardFeature feature) { return feature == Enums.CardFeature.NONE ? 0 : 1 << (int)feature; }


        /// <summary>
        /// Builds a runtime-only setup data (never saved, never a prefab). CAMPAIGN: slice 6.1-f.
        /// Used when restoring a buff snapshot: the snapshot's duration/amount/unique tags/features
        /// feed the buff's normal Initialize path.
        /// </summary>
        public static BuffSetupData CreateRuntime(int duration, int primaryAmount = 0, string dungeonUniqueTag = null, string targetUniqueTag = null, int features = 0)
        {
            // The object is hidden and never saved, so the caller owns it and must destroy it, as
            // BuffManager.RestoreBuff does.
            BuffSetupData setup = new GameObject("Restored Buff Setup Data") { hideFlags = HideFlags.HideAndDontSave }.AddComponent<BuffSetupData>();

            setup._duration = duration;
            setup._primaryAmount = primaryAmount;
            // Null tags become empty strings, so checks made with IsNullOrEmpty treat them as
            // absent.
            setup._dungeonUniqueTag = dungeonUniqueTag ?? "";
            setup._targetUniqueTag = targetUniqueTag ?? "";
            setup._features = features;

            return setup;
        }
    }
}
