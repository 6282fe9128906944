/*
 * Holds the campaign settings set in the inspector: how many slots New campaign offers, which
 * completed quests open later acts, a background image per act, and the cue played on entering a
 * campaign. ActIllustration walks down from the requested act to the first image present, so gaps
 * in the list fall back to earlier acts.
 */
using System.Collections.Generic;
using Sound;
using UnityEngine;

namespace Campaigns
{
    /// <summary>The quest that opens an act.</summary>
    [System.Serializable]
    public class CampaignActMilestone
    {
        [Tooltip("The quest whose completion opens this act. A slot shows the highest act whose quest is completed.")]
        public string QuestId;

        /// <summary>
        /// Every campaign starts in act 1, and ActOf only takes a milestone whose act is above the
        /// current one, so an act below 2 could never count.
        /// </summary>
        [Min(2)]
        public int Act = 2;
    }

    [CreateAssetMenu(fileName = "CampaignConfig", menuName = "Create/DcgAssets/Campaign Config")]
    public class CampaignConfig : ScriptableObject
    {
        public const int DefaultSlotCount = 5;

        [Tooltip("Campaign slots offered by New campaign. Lowering it hides nothing: a campaign in a slot above it stays listed, loadable and deletable, and only counts against creating a new one.")]
        [SerializeField]
        [Min(1)]
        private int _slotCount = DefaultSlotCount;

        [SerializeField]
        private List<CampaignActMilestone> _actMilestones = new List<CampaignActMilestone>
        {
            new CampaignActMilestone { Act = 2, QuestId = "quest_story_guild_portal" },
        };

        [Tooltip("The background of a filled campaign slot, by the act the campaign has reached: element 0 is act 1. An act with no image (or beyond the list) shows the nearest lower act's.")]
        [SerializeField]
        private List<Sprite> _actIllustrations = new List<Sprite>();

        [Tooltip("Played as the screen starts fading to black on every way into a campaign (Continue, New, Load, Replace).")]
        [SerializeField]
        private SoundCue _enterCampaignCue = new SoundCue();

        /// <summary>
        /// Min(1) only constrains the inspector, so the getter clamps too: a stored 0 or a negative
        /// value still yields one slot.
        /// </summary>
        public int SlotCount => Mathf.Max(1, _slotCount);

        public IReadOnlyList<CampaignActMilestone> ActMilestones => _actMilestones;

        public IReadOnlyList<Sprite> ActIllustrations => _actIllustrations;

        /// <summary>
        /// The background of a campaign that has reached <paramref name="act"/>: the
        /// nearest lower act's when the act's own image is missing.
        /// </summary>
        public Sprite ActIllustration(int act)
        {
            // Starts at the act's own index, capped to the list: act 3 with two images starts at
            // index 1 (act 2); an act of 0 or less skips the loop and returns null.
            for (int i = Mathf.Min(act, _actIllustrations.Count) - 1; i >= 0; i--)
            {
                if (_actIllustrations[i] != null)
                {
                    return _actIllustrations[i];
                }
            }

            return null;
        }

        public SoundCue EnterCampaignCue => _enterCampaignCue;

        /// <summary>
        /// Test-run convenience: opening the last campaign played at startup instead
        /// of showing the title screen. Always off.
        /// </summary>
        public bool EditorAutoContinue => false;
    }
}
