/*
 * Exposes an entity category, set in the inspector, as a read-only Type property.
 */
using Enums;
using UnityEngine;

namespace Entities
{
    public class EntityType : MonoBehaviour
    {
        [SerializeField] private EntityTypeEnum _type;

        public EntityTypeEnum Type => _type;
    }
}
