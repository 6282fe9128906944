using System.Collections.Generic;

namespace GameEntities
{
    /// <summary>
    /// Adds the entity's current state lines to its tooltip.
    /// </summary>
    public interface IGameEntityLiveDescription
    {
        /// <summary>
        /// Appends lines to the list given rather than returning a new one.
        /// </summary>
        void AppendLiveLines(List<string> lines);
    }
}
