using System.Collections.Generic;
using Enums;

namespace Cards.Upgrades
{
    /// <summary>
    /// Runtime object that can expose card feature slots.
    /// </summary>
    public interface ICardFeatureTarget
    {
        /// <summary>
        /// Read-only, so features are added through EnableFeature.
        /// </summary>
        IReadOnlyCollection<CardFeature> SupportedFeatures { get; }

        void EnableFeature(CardFeature feature);
    }

    public enum CardParameterOperation
    {
        SET,
        ADD,
    }
}
