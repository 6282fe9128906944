using System.Collections.Generic;
using UnityEngine;

namespace Encounters
{
    /// <summary>
    /// A processor run once per tile build, over the slots the tile's rolling pass left rolled.
    /// Unlike EncounterDirectorProcessor - a per-spawn correction - this sees the whole tile at
    /// once and may replace the selection of any of its slots.
    /// </summary>
    public abstract class EncounterDirectorTileProcessor : MonoBehaviour
    {
        /// <summary>
        /// Called once per tile build, after every slot has rolled its encounter.
        /// The slots are mutable: a processor replaces a selection through EncounterSlot.SetSelection.
        /// </summary>
        public abstract void ProcessTile(IReadOnlyList<EncounterSlot> slots);
    }
}
