// The host program: stands where the Unity player would. It registers the game's scenes, starts on the opening
// scene (or the scene its first argument names), runs the frame loop at 60 frames a second and takes the player's
// input from standard input, one action a line.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;

namespace Example
{
    public static class Host
    {
        const float FrameTime = 1f / 60f;

        // The TelemetryConfig the scene ships; its release endpoint names the collector's default port.
        public const string TelemetryConfigPath = "Assets/Telemetry/TelemetryConfig.json";
        const int DefaultTelemetryPort = 47816;
        // The VersionCheckConfig's two addresses name the version server's default port.
        const int DefaultVersionPort = 47817;

        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            using var collector = StartTelemetryCollector();
            using var versionServer = StartVersionServer();
            PlayerLoop.Initialize(typeof(Boot.OpeningSceneLoader).Assembly);
            SceneRegistry.Register("OpeningScene", OpeningScene.Build);
            SceneRegistry.Register("DungeonScene", DungeonScene.Build);
            SceneRegistry.Register("TowerSample", TowerSample.Build);
            SceneRegistry.LoadFirst(args.Length > 0 ? args[0] : "OpeningScene");
            PlayerLoop.Step(FrameTime);
            string line;
            while (!PlayerLoop.QuitRequested && (line = Console.ReadLine()) != null)
            {
                Run(line.Trim());
            }
            PlayerLoop.Quit();
            return 0;
        }

        // The local telemetry server: PROGRAM_TELEMETRY_PORT (default 47816) on 127.0.0.1, the config's key, and
        // what it accepts written to PROGRAM_TELEMETRY_RECEIVED (default telemetry-received/ beside the data folder).
        static TelemetryCollector StartTelemetryCollector()
        {
            var port = Port("PROGRAM_TELEMETRY_PORT", DefaultTelemetryPort);
            var folder = Environment.GetEnvironmentVariable("PROGRAM_TELEMETRY_RECEIVED");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(Application.persistentDataPath)), "telemetry-received");
            }
            var config = UnityStandIn.Assets.Load<Telemetry.TelemetryConfig>(TelemetryConfigPath);
            try
            {
                return new TelemetryCollector(port, config != null ? config.HmacKey : "", folder);
            }
            catch (Exception exception)
            {
                Console.WriteLine($"Telemetry collector: cannot listen on 127.0.0.1:{port} ({exception.Message})");
                return null;
            }
        }

        // The local version server: PROGRAM_VERSION_PORT (default 47817) on 127.0.0.1, serving the latest version
        // PROGRAM_LATEST_VERSION and the download address PROGRAM_LATEST_LINK (a file without its setting is a 404).
        static VersionServer StartVersionServer()
        {
            var port = Port("PROGRAM_VERSION_PORT", DefaultVersionPort);
            try
            {
                return new VersionServer(port, Environment.GetEnvironmentVariable("PROGRAM_LATEST_VERSION"), Environment.GetEnvironmentVariable("PROGRAM_LATEST_LINK"));
            }
            catch (Exception exception)
            {
                Console.WriteLine($"Version server: cannot listen on 127.0.0.1:{port} ({exception.Message})");
                return null;
            }
        }

        static int Port(string setting, int fallback) =>
            int.TryParse(Environment.GetEnvironmentVariable(setting), out var port) ? port : fallback;

        // Frames run as fast as they can, but take their real 1/60 s while a web request is in flight, so a
        // request gets the wall-clock time the frames say has passed, as in the player.
        static void Frames(int count)
        {
            for (var i = 0; i < count && !PlayerLoop.QuitRequested; i++)
            {
                var started = Stopwatch.GetTimestamp();
                PlayerLoop.Step(FrameTime);
                var left = FrameTime - Stopwatch.GetElapsedTime(started).TotalSeconds;
                if (WebRequests.InFlight > 0 && left > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(left));
                }
            }
        }

        static void Run(string line)
        {
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var argument = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "":
                case "#":
                    return;
                case "wait":
                    Frames(Math.Max(1, (int)Math.Round(float.Parse(argument, CultureInfo.InvariantCulture) / FrameTime)));
                    return;
                case "click":
                    Click(argument, PointerEventData.InputButton.Left);
                    break;
                case "rightclick":
                    Click(argument, PointerEventData.InputButton.Right);
                    break;
                case "point":
                    Point(argument);
                    break;
                case "press":
                    Press(true);
                    break;
                case "release":
                    Press(false);
                    break;
                case "type":
                    TextInput.Type(argument);
                    break;
                case "key":
                    InputHost.KeyDown(argument);
                    break;
                case "screen":
                    Screen();
                    return;
                case "inspect":
                    Inspect(argument);
                    return;
                case "quit":
                    PlayerLoop.QuitRequested = true;
                    return;
                default:
                    Console.WriteLine($"Unknown input: {line}");
                    return;
            }
            Frames(1);
        }

        // The active GameObject at a hierarchy path from a scene root, "Root/Child/Grandchild"; where siblings
        // share a name, "Child[2]" is the second of them, and a name without an index the first.
        static GameObject Find(string path)
        {
            var parts = path.Split('/');
            foreach (var root in SceneRegistry.Roots())
            {
                if (root.name != parts[0] || !root.activeInHierarchy)
                {
                    continue;
                }
                var found = root.transform;
                for (var i = 1; i < parts.Length && found != null; i++)
                {
                    found = Child(found, parts[i]);
                }
                if (found != null && found.gameObject.activeInHierarchy)
                {
                    return found.gameObject;
                }
            }
            Console.WriteLine($"No active object at {path}");
            return null;
        }

        static Transform Child(Transform parent, string part)
        {
            var index = 1;
            var open = part.LastIndexOf('[');
            if (part.EndsWith("]") && open > 0 && int.TryParse(part.Substring(open + 1, part.Length - open - 2), out index))
            {
                part = part.Substring(0, open);
            }
            return parent.Cast<Transform>().Where(c => c.name == part).Skip(index - 1).FirstOrDefault();
        }

        static PointerEventData Pointer(PointerEventData.InputButton button = PointerEventData.InputButton.Left) =>
            new PointerEventData(EventSystem.current) { button = button };

        static void Click(string path, PointerEventData.InputButton button)
        {
            var target = Find(path);
            if (target == null)
            {
                return;
            }
            Point(path);
            ExecuteEvents.Execute(target, Pointer(button), ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(target, Pointer(button), ExecuteEvents.pointerClickHandler);
        }

        static void Point(string path)
        {
            var target = Find(path);
            var previous = PointerTarget.Current;
            if (previous == target)
            {
                return;
            }
            if (previous != null)
            {
                ExecuteEvents.Execute(previous, Pointer(), ExecuteEvents.pointerExitHandler);
            }
            PointerTarget.Current = target;
            PointerHits.Target = target;
            if (target != null)
            {
                var camera = Camera.main;
                var position = camera != null ? camera.WorldToScreenPoint(target.transform.position) : target.transform.position;
                InputHost.MousePosition(new Vector2(position.x, position.y));
                ExecuteEvents.Execute(target, Pointer(), ExecuteEvents.pointerEnterHandler);
            }
        }

        static void Press(bool down)
        {
            InputHost.MouseButton(down);
            var target = PointerTarget.Current;
            if (target != null && down)
            {
                ExecuteEvents.Execute(target, Pointer(), ExecuteEvents.pointerDownHandler);
            }
        }

        // Prints the texts active on screen with their paths, then the buttons that can be clicked, the audio sources that
        // are playing (each clip with its mixer group and level), and the pictures shown (the images showing a sprite of the
        // assets, a full-screen overlay such as the fade while it covers the screen, the renderers the game lit or coloured, and
        // the UI objects moved from their place).
        static void Screen()
        {
            var texts = new List<string>();
            var buttons = new List<string>();
            var audio = new List<string>();
            var images = new List<string>();
            foreach (var root in SceneRegistry.Roots().Where(r => r.activeInHierarchy))
            {
                var cover = root.GetComponent<CanvasGroup>();
                if (cover != null && cover.alpha > 0 && root.GetComponent<Canvas>()?.enabled == true)
                {
                    images.Add($"  {root.name} covers the screen (alpha {cover.alpha.ToString("0.00", CultureInfo.InvariantCulture)})");
                }
                foreach (var image in root.GetComponentsInChildren<Image>().Where(i => i.enabled && i.sprite != null && i.sprite.name != "" && i.color.a > 0))
                {
                    images.Add($"  {PathOf(image.transform)}: {image.sprite.name} (alpha {image.color.a.ToString("0.00", CultureInfo.InvariantCulture)})");
                }
                images.AddRange(root.GetComponentsInChildren<Light>().Where(l => l.enabled).Select(l => $"  {PathOf(l.transform)}: light"));
                images.AddRange(root.GetComponentsInChildren<Renderer>().Select(r => (r, UnityStandIn.RendererOutput.Describe(r))).Where(p => p.Item2 != null).Select(p => $"  {PathOf(p.r.transform)}: {p.Item2}"));
                images.AddRange(root.GetComponentsInChildren<RectTransform>().Where(r => r.anchoredPosition != Vector2.zero)
                    .Select(r => string.Format(CultureInfo.InvariantCulture, "  {0}: moved {1:0.#} {2:0.#}", PathOf(r), r.anchoredPosition.x, r.anchoredPosition.y)));
                foreach (var text in root.GetComponentsInChildren<TMP_Text>())
                {
                    if (text.enabled && !string.IsNullOrWhiteSpace(text.text))
                    {
                        texts.Add($"  {PathOf(text.transform)}: {text.text.Replace("\n", " / ")}");
                    }
                }
                foreach (var button in root.GetComponentsInChildren<Button>())
                {
                    if (button.IsInteractable())
                    {
                        buttons.Add($"  {PathOf(button.transform)}");
                    }
                }
                foreach (var source in root.GetComponentsInChildren<AudioSource>())
                {
                    var group = source.outputAudioMixerGroup != null ? source.outputAudioMixerGroup.name : "Master";
                    audio.AddRange(AudioOutput.Playing(source).Select(p =>
                        string.Format(CultureInfo.InvariantCulture, "  {0}: {1} ({2}, volume {3:0.00})", PathOf(source.transform), p.clip.name, group, p.volume)));
                }
            }
            Console.WriteLine("Screen texts:");
            texts.ForEach(Console.WriteLine);
            Console.WriteLine("Buttons:");
            buttons.ForEach(Console.WriteLine);
            Console.WriteLine("Audio:");
            audio.ForEach(Console.WriteLine);
            Console.WriteLine("Images:");
            images.ForEach(Console.WriteLine);
        }

        // Prints where an active object stands in its parent (position, rotation in degrees, scale), for what the game moves.
        static void Inspect(string path)
        {
            var target = Find(path);
            if (target != null)
            {
                var t = target.transform;
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: position {1:0.00} {2:0.00} {3:0.00}, rotation {4:0.0} {5:0.0} {6:0.0}, scale {7:0.00} {8:0.00} {9:0.00}",
                    path, t.localPosition.x, t.localPosition.y, t.localPosition.z, t.localRotation.eulerAngles.x, t.localRotation.eulerAngles.y, t.localRotation.eulerAngles.z,
                    t.localScale.x, t.localScale.y, t.localScale.z));
            }
        }

        static string PathOf(Transform transform)
        {
            if (transform.parent == null)
            {
                return transform.name;
            }
            var index = transform.parent.Cast<Transform>().Where(c => c.name == transform.name).ToList().IndexOf(transform) + 1;
            return PathOf(transform.parent) + "/" + transform.name + (index > 1 ? $"[{index}]" : "");
        }
    }
}
