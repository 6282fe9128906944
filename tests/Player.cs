// Starts the program as the start command does, in its own process with a fresh save folder, feeds it the
// player's input lines and returns what it printed. The telemetry collector it starts keeps what it receives in
// ReceivedPath.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

// Every run of the program listens on the telemetry collector's port, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public sealed class Player : IDisposable
    {
        public string DataPath { get; } = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));

        public string ReceivedPath => DataPath + "-received";

        // The welcome quest the root menu shows before its entries on a first start: its two pages, then its first
        // ending.
        public static readonly string[] Welcome = { "click " + WelcomeButton, "click " + WelcomeButton, "click " + WelcomeButton };

        const string WelcomeButton = "Canvas/RootMenu/QuestOverlay/Box/Complete";

        // More settings for the program, e.g. PROGRAM_TELEMETRY_PORT.
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();

        // The scene the program starts on, given as its first argument; none for the opening scene.
        public string Scene { get; set; } = "";

        public string Play(params string[] lines)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll") + " " + Scene)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.Environment["PROGRAM_DATA_PATH"] = DataPath;
            start.Environment["PROGRAM_TELEMETRY_RECEIVED"] = ReceivedPath;
            foreach (var setting in Settings)
            {
                start.Environment[setting.Key] = setting.Value;
            }
            using var process = Process.Start(start);
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEndAsync();
            foreach (var line in lines)
            {
                process.StandardInput.WriteLine(line);
            }
            process.StandardInput.WriteLine("quit");
            process.StandardInput.Close();
            if (!process.WaitForExit(120_000))
            {
                process.Kill(true);
            }
            return output.Result + error.Result;
        }

        public void Dispose()
        {
            foreach (var folder in new[] { DataPath, ReceivedPath })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
