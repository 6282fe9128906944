// Stand-in for Unity's asset loading and UnityEngine.Resources (Unity engine): each asset is one JSON file under
// Assets/, a ScriptableObject ({"$type": ..., fields}) or a prefab (a GameObject tree with its components).
// References to other assets are their paths; "#Child/Path" points inside the same prefab ("#Child/Path:Type" at
// its component of that type, for a field typed Component). Missing art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    public static class Assets
    {
        static string s_Root;
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        internal static bool CreatingAsset;

        // The project folder that holds Assets/: PROGRAM_ASSETS, else the first parent of the program that has one.
        public static string Root
        {
            get
            {
                if (s_Root == null)
                {
                    s_Root = Environment.GetEnvironmentVariable("PROGRAM_ASSETS");
                    for (var dir = new DirectoryInfo(AppContext.BaseDirectory); string.IsNullOrEmpty(s_Root) && dir != null; dir = dir.Parent)
                    {
                        if (Directory.Exists(Path.Combine(dir.FullName, "Assets")))
                        {
                            s_Root = Path.Combine(dir.FullName, "Assets");
                        }
                    }
                }
                return s_Root;
            }
        }

        static string FullPath(string assetPath)
        {
            var relative = assetPath.StartsWith("Assets/") ? assetPath.Substring("Assets/".Length) : assetPath;
            if (!relative.EndsWith(".json"))
            {
                relative += ".json";
            }
            return Path.Combine(Root ?? "Assets", relative);
        }

        public static T Load<T>(string assetPath) where T : Object => Load(assetPath, typeof(T)) as T;

        public static Object Load(string assetPath, Type type)
        {
            var hash = assetPath.IndexOf('#');
            var inside = hash >= 0 ? assetPath.Substring(hash + 1) : null;
            var file = hash >= 0 ? assetPath.Substring(0, hash) : assetPath;
            var asset = LoadFile(file);
            if (asset == null)
            {
                // When no file exists, a concrete engine type that is not a component, GameObject
                // or ScriptableObject gets a blank placeholder, cached by type and path, so a load
                // can return an object where Unity's Resources.Load returns null for a path that
                // does not exist.
                return IsArt(type) ? Placeholder(type, assetPath) : null;
            }
            return Select(asset, inside, type);
        }

        static Object LoadFile(string assetPath)
        {
            var full = FullPath(assetPath);
            if (s_Cache.TryGetValue(full, out var cached))
            {
                return cached;
            }
            if (!File.Exists(full))
            {
                return null;
            }
            var json = File.ReadAllText(full);
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            Object asset;
            if (root.TryGetProperty("components", out _) || root.TryGetProperty("children", out _))
            {
                asset = LoadPrefab(root, full);
            }
            else
            {
                var type = FindType(root.GetProperty("$type").GetString());
                asset = (Object)Activator.CreateInstance(type, true);
                asset.name = Path.GetFileNameWithoutExtension(full);
                s_Cache[full] = asset;
                SerializedFields.Populate(asset, json, Resolve);
                if (asset is ScriptableObject so)
                {
                    ScriptableObject.Wake(so);
                }
            }
            return asset;
        }

        static GameObject LoadPrefab(JsonElement root, string full)
        {
            var fills = new List<(Object target, string json)>();
            CreatingAsset = true;
            GameObject prefab;
            try
            {
                prefab = CreateNode(root, fills);
            }
            finally
            {
                CreatingAsset = false;
            }
            prefab.name = root.TryGetProperty("name", out var n) ? n.GetString() : Path.GetFileNameWithoutExtension(full);
            s_Cache[full] = prefab;
            foreach (var (target, json) in fills)
            {
                SerializedFields.Populate(target, json, (path, type) => path.StartsWith("#")
                    ? Select(target is Component c ? c.transform.root.gameObject : prefab, path.Substring(1), type)
                    : Resolve(path, type));
            }
            return prefab;
        }

        static GameObject CreateNode(JsonElement node, List<(Object, string)> fills)
        {
            var go = new GameObject(node.TryGetProperty("name", out var n) ? n.GetString() : "GameObject");
            go.m_IsAsset = true;
            go.m_ActiveSelf = !node.TryGetProperty("active", out var active) || active.GetBoolean();
            if (node.TryGetProperty("tag", out var tag))
            {
                go.tag = tag.GetString();
            }
            if (node.TryGetProperty("layer", out var layer))
            {
                go.layer = layer.GetInt32();
            }
            if (node.TryGetProperty("components", out var components))
            {
                foreach (var element in components.EnumerateArray())
                {
                    var type = FindType(element.GetProperty("$type").GetString());
                    Component component;
                    if (typeof(Transform).IsAssignableFrom(type))
                    {
                        if (type == typeof(RectTransform) && !(go.transform is RectTransform))
                        {
                            go.ReplaceTransform(new RectTransform());
                        }
                        component = go.transform;
                    }
                    else
                    {
                        component = (Component)Activator.CreateInstance(type, true);
                        go.AttachComponent(component);
                    }
                    fills.Add((component, element.GetRawText()));
                }
            }
            if (node.TryGetProperty("children", out var children))
            {
                foreach (var element in children.EnumerateArray())
                {
                    var child = CreateNode(element, fills);
                    child.transform.SetParent(go.transform, false);
                }
            }
            return go;
        }

        // "Child/Path" inside a tree, with the component of the wanted type.
        static Object Select(Object asset, string inside, Type type)
        {
            if (!(asset is GameObject go))
            {
                return type.IsInstanceOfType(asset) ? asset : null;
            }
            var colon = inside?.IndexOf(':') ?? -1;
            if (colon >= 0)
            {
                type = SerializedFields.ResolveType(inside.Substring(colon + 1));
                inside = inside.Substring(0, colon);
            }
            var target = string.IsNullOrEmpty(inside) ? go.transform : go.transform.Find(inside);
            if (target == null)
            {
                return null;
            }
            if (type == null || type.IsAssignableFrom(typeof(GameObject)))
            {
                return target.gameObject;
            }
            return target.gameObject.GetComponent(type);
        }

        static object Resolve(string path, Type type) => string.IsNullOrEmpty(path) ? null : Load(path, type);

        static bool IsArt(Type type) => type != null && !typeof(Component).IsAssignableFrom(type) &&
            !typeof(GameObject).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type) &&
            type != typeof(Object) && !type.IsAbstract && type.Assembly == typeof(Object).Assembly;

        static Object Placeholder(Type type, string path)
        {
            var full = "placeholder:" + type.FullName + ":" + path;
            if (!s_Cache.TryGetValue(full, out var blank))
            {
                blank = (Object)Activator.CreateInstance(type, true);
                blank.name = Path.GetFileNameWithoutExtension(path);
                s_Cache[full] = blank;
            }
            return blank;
        }

        static Type FindType(string name) =>
            SerializedFields.ResolveType(name) ?? throw new InvalidOperationException($"Asset type '{name}' not found.");

        internal static IEnumerable<string> FilesUnder(string folder)
        {
            var full = Path.Combine(Root ?? "Assets", folder);
            if (!Directory.Exists(full))
            {
                return Enumerable.Empty<string>();
            }
            return Directory.EnumerateFiles(full, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Path.GetRelativePath(Root, f).Replace('\\', '/'));
        }
    }
}

namespace UnityEngine
{
    public static class Resources
    {
        /// <summary>
        /// This looks only in the one Resources folder directly under Root, for the path with .json
        /// added; Unity searches every folder named Resources in the project.
        /// </summary>
        public static T Load<T>(string path) where T : Object => UnityStandIn.Assets.Load<T>("Resources/" + path);

        /// <summary>
        /// This gathers every .json file under that folder and its subfolders, in ordinal path
        /// order, and drops those that do not load as T; like Load, it reads only the one Resources
        /// folder under Root.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object =>
            UnityStandIn.Assets.FilesUnder(Path.Combine("Resources", path))
                .Select(file => UnityStandIn.Assets.Load(file, typeof(T)) as T)
                .Where(asset => asset != null)
                .ToArray();
    }
}
