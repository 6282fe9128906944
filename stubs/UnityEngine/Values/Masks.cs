// Stand-in for UnityEngine.LayerMask, RenderingLayerMask and EntityId (Unity engine): layer names, rendering-layer bits, object ids.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        // Only Unity's built-in layers; project layers are not known here, so they read as -1.
        public static int NameToLayer(string layerName)
        {
            switch (layerName)
            {
                case "Default": return 0;
                case "TransparentFX": return 1;
                case "Ignore Raycast": return 2;
                case "Water": return 4;
                case "UI": return 5;
                default: return -1;
            }
        }
    }

    [Serializable]
    public struct RenderingLayerMask
    {
        [SerializeField] private uint m_Bits;

        public uint value => m_Bits;

        public static implicit operator RenderingLayerMask(uint bits) => new RenderingLayerMask { m_Bits = bits };
        public static implicit operator uint(RenderingLayerMask mask) => mask.m_Bits;
    }

    public struct EntityId : IEquatable<EntityId>
    {
        private readonly int m_Id;

        internal EntityId(int id) { m_Id = id; }

        public static bool operator ==(EntityId a, EntityId b) => a.m_Id == b.m_Id;
        public static bool operator !=(EntityId a, EntityId b) => a.m_Id != b.m_Id;
        public bool Equals(EntityId other) => m_Id == other.m_Id;
        public override bool Equals(object obj) => obj is EntityId other && other.m_Id == m_Id;
        public override int GetHashCode() => m_Id;
        public override string ToString() => m_Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
