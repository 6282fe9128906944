// Stand-in for UnityEngine.Time, Debug and Application (Unity engine): the clock the player loop advances,
// the log on the console, persistentDataPath from a setting, and quitting.
using System;
using System.IO;
using UnityStandIn;

namespace UnityEngine
{
    /// <summary>
    /// The clock moves only when PlayerLoop.Step calls Advance, and Application takes its data path
    /// and version from environment variables.
    /// </summary>
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }

        // Nothing sets a time scale, so scaled time runs with unscaled time.
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = deltaTime = dt;
            unscaledTime += dt;
            time += dt;
            frameCount++;
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild => Environment.GetEnvironmentVariable("UNITY_DEBUG_BUILD") == "1";

        static void Write(string kind, object message) =>
            Console.Out.WriteLine(kind == null ? $"{message}" : $"{kind}: {message}");

        public static void Log(object message) => Write(null, message);
        /// <summary>
        /// The context is ignored here; Unity ties the message to that object.
        /// </summary>
        public static void Log(object message, Object context) => Write(null, message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogWarning(object message, Object context) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogError(object message, Object context) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Exception", exception);
        /// <summary>
        /// Only logs a warning; Unity pauses the editor.
        /// </summary>
        public static void Break() => Write("Warning", "Debug.Break");
    }

    public static class Application
    {
        static string s_PersistentDataPath;

        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    s_PersistentDataPath = Environment.GetEnvironmentVariable("PROGRAM_DATA_PATH");
                    if (string.IsNullOrEmpty(s_PersistentDataPath))
                    {
                        s_PersistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
                    }
                    Directory.CreateDirectory(s_PersistentDataPath);
                }
                return s_PersistentDataPath;
            }
        }

        public static string version => Environment.GetEnvironmentVariable("PROGRAM_VERSION") ?? "1.0.0";
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static bool isPlaying => true;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static event Action quitting;

        public static bool CanStreamedLevelBeLoaded(string levelName) => SceneRegistry.IsRegistered(levelName);

        public static void OpenURL(string url) => Debug.Log($"Application.OpenURL: {url}");

        /// <summary>
        /// Only sets a flag the host must read; Unity shuts the player down.
        /// </summary>
        public static void Quit() => PlayerLoop.QuitRequested = true;

        internal static void RaiseQuitting() => quitting?.Invoke();
    }
}
