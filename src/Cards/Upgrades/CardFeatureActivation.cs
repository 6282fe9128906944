/*
 * Serializable pair of target component and feature; its ToString shows the target's type name, or
 * "<no target>", followed by the feature.
 */
using System;
using Enums;
using UnityEngine;

namespace Cards.Upgrades
{
    // A level change's activation of one feature its target supports.
    [Serializable]
    public class CardFeatureActivation
    {
        public Component Target;
        public CardFeature Feature;

        public CardFeatureActivation()
        {
        }

        public CardFeatureActivation(Component target, CardFeature feature)
        {
            Target = target;
            Feature = feature;
        }

        public override string ToString()
        {
            return $"{(Target != null ? Target.GetType().Name : "<no target>")}: {Feature}";
        }
    }
}
