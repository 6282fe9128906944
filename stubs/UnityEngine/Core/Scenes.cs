// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes registered by name by the host; loading one
// unloads the last (sceneUnloaded fires) and builds the new one; the async load holds at 0.9 while
// allowSceneActivation is off.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityStandIn
{
    /// <summary>
    /// Each loaded scene gets a handle from a counter, with handle 1 kept for the DontDestroyOnLoad
    /// scene, which Load never unloads. Queue adds a pending load, and TickLoads raises its
    /// progress at the start of each Step. At the end of each Step, ActivatePendingLoads builds at
    /// most one ready scene, after destroying the live roots of every other scene.
    /// </summary>
    public static class SceneRegistry
    {
        sealed class SceneData
        {
            public string Name;
            public int BuildIndex;
            public readonly List<GameObject> Roots = new List<GameObject>();
        }

        sealed class Pending
        {
            public string Name;
            public AsyncOperation Operation;
        }

        public const int DontDestroyOnLoadScene = 1;
        static int s_NextHandle = 2;
        static readonly Dictionary<int, SceneData> s_Loaded = new Dictionary<int, SceneData>
        {
            [DontDestroyOnLoadScene] = new SceneData { Name = "DontDestroyOnLoad", BuildIndex = -1 }
        };
        static readonly List<(string name, Action build)> s_Registered = new List<(string, Action)>();
        static readonly List<Pending> s_Pending = new List<Pending>();

        internal static int CurrentSceneHandle { get; private set; }

        public static void Register(string name, Action build) => s_Registered.Add((name, build));

        internal static bool IsRegistered(string name) => s_Registered.Any(s => s.name == name);

        internal static string NameOf(int handle) => s_Loaded.TryGetValue(handle, out var s) ? s.Name : null;
        internal static int BuildIndexOf(int handle) => s_Loaded.TryGetValue(handle, out var s) ? s.BuildIndex : -1;

        internal static void AddRoot(GameObject go)
        {
            if (!go.m_IsAsset && s_Loaded.TryGetValue(go.m_SceneHandle, out var scene) && !scene.Roots.Contains(go))
            {
                scene.Roots.Add(go);
            }
        }

        internal static void RemoveRoot(GameObject go)
        {
            foreach (var scene in s_Loaded.Values)
            {
                scene.Roots.Remove(go);
            }
        }

        public static IEnumerable<GameObject> Roots() =>
            s_Loaded.Values.ToList().SelectMany(s => s.Roots.ToList()).Where(r => r);

        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            foreach (var scene in s_Loaded.Values.ToList())
            {
                foreach (var root in scene.Roots.ToList())
                {
                    if (!root)
                    {
                        continue;
                    }
                    foreach (var t in Lifecycle.TransformsInTree(root))
                    {
                        yield return t.gameObject;
                    }
                }
            }
        }

        // Builds a registered scene at once, as the first scene of the player.
        public static void LoadFirst(string name) => Load(name);

        internal static AsyncOperation Queue(string name, bool activate)
        {
            var operation = new AsyncOperation { allowSceneActivation = activate };
            if (!IsRegistered(name))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            s_Pending.Add(new Pending { Name = name, Operation = operation });
            return operation;
        }

        // The load reads the scene over a few frames, up to 0.9.
        internal static void TickLoads()
        {
            foreach (var pending in s_Pending)
            {
                // Progress goes 0.3, 0.6, 0.9 over three Steps, so even LoadScene builds its scene
                // at the end of the third frame; Unity finishes LoadScene in the next frame.
                pending.Operation.progress = Math.Min(0.9f, pending.Operation.progress + 0.3f);
            }
        }

        internal static void ActivatePendingLoads()
        {
            var ready = s_Pending.FirstOrDefault(p => p.Operation.progress >= 0.9f && p.Operation.allowSceneActivation);
            if (ready == null)
            {
                return;
            }
            s_Pending.Remove(ready);
            Load(ready.Name);
            ready.Operation.Complete();
        }

        static void Load(string name)
        {
            foreach (var handle in s_Loaded.Keys.Where(h => h != DontDestroyOnLoadScene).ToList())
            {
                foreach (var root in s_Loaded[handle].Roots.ToList())
                {
                    if (root)
                    {
                        PlayerLoop.DestroyNow(root);
                    }
                }
                var unloaded = new Scene(handle);
                // Raised while the scene is still known, so the handlers read its name.
                SceneManager.RaiseUnloaded(unloaded);
                s_Loaded.Remove(handle);
            }
            var entry = s_Registered.First(s => s.name == name);
            var scene = new SceneData { Name = name, BuildIndex = s_Registered.IndexOf(entry) };
            var newHandle = s_NextHandle++;
            s_Loaded[newHandle] = scene;
            CurrentSceneHandle = newHandle;
            entry.build();
            Debug.Log($"Scene '{name}' loaded.");
            PlayerLoop.AfterSceneLoaded();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    using UnityStandIn;

    public enum LoadSceneMode
    {
        Single
    }

    public struct Scene
    {
        readonly int m_Handle;

        internal Scene(int handle) => m_Handle = handle;

        public string name => SceneRegistry.NameOf(m_Handle);
        /// <summary>
        /// The path is built from the name under a fixed folder; Unity returns the scene's real
        /// asset path.
        /// </summary>
        public string path => name == null ? null : $"Assets/Scenes/{name}.unity";
        public int buildIndex => SceneRegistry.BuildIndexOf(m_Handle);
        public bool IsValid() => m_Handle != 0 && name != null;
    }

    public static class SceneManager
    {
        public static event Action<Scene> sceneUnloaded;

        public static Scene GetActiveScene() => new Scene(SceneRegistry.CurrentSceneHandle);

        public static void LoadScene(string sceneName) => SceneRegistry.Queue(sceneName, true);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
            SceneRegistry.Queue(sceneName, true);

        internal static void RaiseUnloaded(Scene scene) => sceneUnloaded?.Invoke(scene);
    }
}
