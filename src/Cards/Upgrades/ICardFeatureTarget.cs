using System;
using System.Collections.Generic;
using Enums;
using UnityEngine;

namespace Cards.Upgrades
{
    // Optional features a card play component can carry, each switched on by a
    // level change targeting that component.
    public interface ICardFeatureTarget
    {
        // The features the component can carry. A level naming a feature outside
        // this set is rejected before the feature is ever enabled.
        IReadOnlyCollection<CardFeature> SupportedFeatures { get; }

        // Turns the feature on.
        void EnableFeature(CardFeature feature);
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class SupportsCardFeatureAttribute : Attribute
    {
        public SupportsCardFeatureAttribute(params CardFeature[] features)
        {
            Features = features ?? Array.Empty<CardFeature>();
        }

        public CardFeature[] Features { get; }

        // The features the type declares across its inheritance chain; a type
        // with no declaration supports none.
        public static CardFeature[] Of(Type type)
        {
            if (type == null)
                return Array.Empty<CardFeature>();

            // Inherited lookup, so a subclass without its own attribute takes its nearest base
            // type's features.
            var attribute = (SupportsCardFeatureAttribute)Attribute.GetCustomAttribute(type, typeof(SupportsCardFeatureAttribute), true);
            return attribute != null ? attribute.Features : Array.Empty<CardFeature>();
        }
    }
}
