// Starts the program as the start command does, in its own process with a fresh save folder, feeds it the
// player's input lines and returns what it printed.
using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    public sealed class Player : IDisposable
    {
        public string DataPath { get; } = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));

        public string Play(params string[] lines)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.Environment["PROGRAM_DATA_PATH"] = DataPath;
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
            if (Directory.Exists(DataPath))
            {
                Directory.Delete(DataPath, true);
            }
        }
    }
}
