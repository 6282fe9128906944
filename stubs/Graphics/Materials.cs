// Stand-in for UnityEngine.Material, MaterialPropertyBlock and Shader (Unity engine): property values and keywords kept by name, with stable property ids; no shading happens.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly List<string> s_Names = new List<string>();
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        Shader() { }

        public static int PropertyToID(string name)
        {
            if (!s_Ids.TryGetValue(name, out var id))
            {
                id = s_Names.Count;
                s_Names.Add(name);
                s_Ids[name] = id;
            }
            return id;
        }

        internal static string NameOf(int id) => id >= 0 && id < s_Names.Count ? s_Names[id] : null;

        // Any shader name is known; the same name gives the same shader.
        public static Shader Find(string name)
        {
            // Unity returns null for a shader name it cannot find, but here an unknown name
            // creates a new shader and caches it.
            if (!s_Shaders.TryGetValue(name, out var shader))
            {
                s_Shaders[name] = shader = new Shader { name = name };
            }
            return shader;
        }
    }

    public class Material : Object
    {
        [Serializable]
        internal class ColorEntry
        {
            public string name;
            public Color value;
        }

        [Serializable]
        internal class VectorEntry
        {
            public string name;
            public Vector2 value;
        }

        [SerializeField] Shader m_Shader;
        [SerializeField] List<ColorEntry> m_Colors = new List<ColorEntry>();
        [SerializeField] List<VectorEntry> m_TextureOffsets = new List<VectorEntry>();
        [SerializeField] List<string> m_Keywords = new List<string>();

        Material() { }

        public Material(Shader shader) { m_Shader = shader; }

        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            name = source.name;
            foreach (var c in source.m_Colors) m_Colors.Add(new ColorEntry { name = c.name, value = c.value });
            foreach (var o in source.m_TextureOffsets) m_TextureOffsets.Add(new VectorEntry { name = o.name, value = o.value });
            m_Keywords.AddRange(source.m_Keywords);
        }

        ColorEntry FindColor(int nameID) => m_Colors.Find(c => c.name == Shader.NameOf(nameID));

        // Without shaders, a material has the properties its asset gives it or that were set on it.
        public bool HasProperty(int nameID)
        {
            var name = Shader.NameOf(nameID);
            return m_Colors.Exists(c => c.name == name) || m_TextureOffsets.Exists(o => o.name == name);
        }

        public Color GetColor(int nameID) => FindColor(nameID)?.value ?? new Color(0f, 0f, 0f, 0f);

        public void SetColor(int nameID, Color value)
        {
            var entry = FindColor(nameID);
            if (entry == null) m_Colors.Add(entry = new ColorEntry { name = Shader.NameOf(nameID) });
            entry.value = value;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            var entry = m_TextureOffsets.Find(o => o.name == name);
            if (entry == null) m_TextureOffsets.Add(entry = new VectorEntry { name = name });
            entry.value = value;
        }

        public void EnableKeyword(string keyword)
        {
            if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> Values = new Dictionary<int, object>();

        public MaterialPropertyBlock() { }

        public void SetColor(int nameID, Color value) => Values[nameID] = value;
        public void SetTexture(string name, Texture value) => Values[Shader.PropertyToID(name)] = value;
    }
}
