/*
 * Serialized list of trait behaviours that TraitManager reads in Awake or receives in SetupTraits.
 */
using System.Collections.Generic;
using Traits.TraitBehaviours;
using UnityEngine;

namespace Traits
{
    public class TraitSet : MonoBehaviour
    {
        [SerializeField] private List<TraitBehaviour> _traitBehaviours;

        public List<TraitBehaviour> TraitBehaviours => _traitBehaviours;
    }
}
