using System.Collections.Generic;
using GameEntities;
using Managers;
using UnityEngine;

namespace Helpers
{
    /// <summary>
    /// Single point where a pickup's player-facing description is assembled:
    /// the static authored text (localized) plus any runtime lines contributed
    /// along the object's parent chain by <see cref="IGameEntityLiveDescription"/>
    /// components. Every popup (dungeon pickup, free inventory drop, corpse, shop)
    /// goes through here, so a live line only has to be written once.
    /// </summary>
    public static class GameEntityText
    {
        /// <summary>
        /// A single shared buffer avoids a new list on each call. It is cleared before and after
        /// use, so this is not reentrant or safe across threads.
        /// </summary>
        private static readonly List<string> LiveLines = new List<string>();

        /// <summary>
        /// Static authored description of a pickup localized, followed by every
        /// non-empty live line an ancestor component contributes (most specific
        /// context first). Empty string when there is nothing to show.
        /// </summary>
        public static string ComposeDescription(GameEntity gameEntity)
        {
            if(gameEntity == null)
            {
                return string.Empty;
            }

            // The description field is used as a localization key. Zero is passed as the count,
            // and an empty key yields an empty string with no lookup.
            string description = string.IsNullOrEmpty(gameEntity.Description)
                ? string.Empty
                : GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(gameEntity.Description, 0);

            // Only the nearest ancestor source on the object or its parents is asked for lines;
            // any sources further up are not consulted.
            IGameEntityLiveDescription liveSource = gameEntity.GetComponentInParent<IGameEntityLiveDescription>();
            if(liveSource == null)
            {
                return description;
            }

            LiveLines.Clear();
            liveSource.AppendLiveLines(LiveLines);
            foreach(string line in LiveLines)
            {
                if(string.IsNullOrEmpty(line))
                {
                    continue;
                }
                // Lines are joined with newlines and empty lines are skipped, so with no static
                // text the first live line leads without a blank line before it.
                description = string.IsNullOrEmpty(description) ? line : description + "\n" + line;
            }
            LiveLines.Clear();
            return description;
        }
    }
}
