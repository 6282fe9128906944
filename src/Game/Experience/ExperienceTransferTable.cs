using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Experience
{
    // How much of a run's experience (PX) reaches the guild, keyed by the prestige level at run
    // start minus the dungeon's tier.
    [CreateAssetMenu(menuName = "DcgAssets/Experience Transfer Table")]
    public class ExperienceTransferTable : ScriptableObject
    {
        [Serializable]
        public struct Entry
        {
            /// <summary>
            /// Rows need not be sorted; ExperienceTransfer scans them all.
            /// </summary>
            [Tooltip("Prestige level at run start minus the dungeon's tier, from which this row applies.")]
            public int MinDelta;
            [Tooltip("Share of the run's PX transferred to the guild, 0..100.")]
            [Range(0, 100)]
            public int Percent;

            public Entry(int minDelta, int percent)
            {
                MinDelta = minDelta;
                Percent = percent;
            }
        }

        [SerializeField]
        private List<Entry> _entries = new List<Entry>();

        public IReadOnlyList<Entry> Entries => _entries;
    }
}
