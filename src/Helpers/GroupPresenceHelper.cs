/*
 * Picks which transforms stay present. Ungrouped ones always pass. Each named group keeps a random
 * subset of the members whose own presence roll succeeds, capped at the group size and topped up
 * to the group minimum.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;

namespace Helpers
{
    public static class GroupPresenceHelper
    {
        public static List<Transform> FilterByGroupPresence(IEnumerable<Transform> transforms)
        {
            var result = new List<Transform>();

            var noGroup = transforms.Where(t => !t.TryGetComponent<GroupPresence>(out _));
            result.AddRange(noGroup);

            var grouped = transforms.Where(t => t.TryGetComponent<GroupPresence>(out _))
                                    .GroupBy(t => t.GetComponent<GroupPresence>().GroupName);

            foreach (var group in grouped)
            {
                var items = group.ToList();
                // Group limits are read from the first member only, so the other members' size
                // values are ignored.
                var presence = items[0].GetComponent<GroupPresence>();
                int maxSize = presence.GroupSize;

                var presentProbabilities = items.Where(t => t.GetComponent<GroupPresence>().Succeeds());

                var selected = presentProbabilities.OrderBy(_ => Random.value)
                    .Take(maxSize)
                    .ToList();

                if (selected.Count < presence.MinSize)
                {
                    var deficit = items.Except(selected).OrderBy(_ => Random.value).ToList();
                    // The top-up draws from members that failed their roll. For example, MinSize 3
                    // with one success adds two random others.
                    selected.AddRange(deficit.Take(presence.MinSize - selected.Count));
                }

                result.AddRange(selected);
            }

            return result;
        }
    }
}
