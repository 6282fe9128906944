using System;
using System.IO;
using UnityEngine;

namespace Telemetry
{
    // Paths and small file primitives shared by the telemetry stores. Everything lives under
    // persistentDataPath/telemetry, so QA can copy the folder off a device to see exactly what got
    // recorded. All file work is best-effort: a broken disk must never reach gameplay.
    internal static class TelemetryPaths
    {
        /// <summary>
        /// The telemetry folder stays fixed because QA copies it off devices and every path below
        /// is built from it.
        /// </summary>
        private const string FolderName = "telemetry";
        private const string StateFileName = "state.json";
        private const string EconomyBufferFileName = "economy.jsonl";
        private const string QueueFolderName = "queue";
        public const string QueueFileExtension = ".json.gz";

        // One buffer file per campaign, named after the campaign id. Closed campaigns keep theirs
        // until it can be sent, so the sender can drain them independently of the live campaign.
        private const string EconomyFolderName = "economy";
        private const string EconomyBufferExtension = ".jsonl";

        public static string Folder => Path.Combine(Application.persistentDataPath, FolderName);

        public static string StateFile => Path.Combine(Folder, StateFileName);
        public static string QueueFolder => Path.Combine(Folder, QueueFolderName);

        // The pre-per-campaign location of the buffer. Only read while migrating old installs.
        public static string LegacyEconomyBufferFile => Path.Combine(Folder, EconomyBufferFileName);

        public static string EconomyFolder => Path.Combine(Folder, EconomyFolderName);

        /// <summary>
        /// The campaign id is used as the file name unchanged, so two campaigns share a buffer only
        /// when their ids are equal.
        /// </summary>
        public static string EconomyBufferFileFor(string campaignId) => Path.Combine(EconomyFolder, campaignId + EconomyBufferExtension);

        // Moves a file, overwriting whatever is already at the destination. False when there is no
        // source to move - callers treat that as a normal, quiet outcome.
        public static bool TryMove(string from, string to)
        {
            try
            {
                if (!File.Exists(from))
                {
                    return false;
                }
                // The destination folder is created first, so a move into a fresh economy or queue
                // folder still succeeds.
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                // File.Move on .NET Standard will not overwrite, so an existing target is deleted
                // first. If the process fails between the delete and the move, only the source
                // remains.
                if (File.Exists(to))
                {
                    File.Delete(to);
                }
                File.Move(from, to);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Removes every economy buffer on the device, the legacy one included. What already sits in
        // the queue is untouched.
        public static void DeleteEconomyBuffers()
        {
            // The legacy buffer is removed even when the per-campaign folder was never created.
            TryDelete(LegacyEconomyBufferFile);

            try
            {
                if (!Directory.Exists(EconomyFolder))
                {
                    return;
                }
                foreach (string file in Directory.GetFiles(EconomyFolder))
                {
                    TryDelete(file);
                }
            }
            catch (Exception)
            {
                // Leave the folder in place: it is empty or partially cleaned, and appends recreate
                // files on demand, so there is nothing a broken delete could corrupt.
            }
        }

        public static bool TryReadText(string path, out string text)
        {
            // Text stays null on a missing file and on a read error alike; callers cannot tell the
            // two apart.
            text = null;
            try
            {
                if (!File.Exists(path))
                {
                    return false;
                }
                text = File.ReadAllText(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool TryWriteText(string path, string text)
        {
            // Written as UTF-8 without a BOM. Null text writes an empty file, which Load treats
            // the same as no state.
            return TryWriteBytesAtomic(path, new System.Text.UTF8Encoding(false).GetBytes(text ?? string.Empty));
        }

        public static bool TryAppendLine(string path, string line)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Each line ends in "\n" on every platform. A line that itself holds a newline
                // reads back as two lines.
                File.AppendAllText(path, line + "\n");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string[] ReadLines(string path)
        {
            try
            {
                // A missing or unreadable file gives an empty array, never null.
                return File.Exists(path) ? File.ReadAllLines(path) : Array.Empty<string>();
            }
            catch (Exception)
            {
                return Array.Empty<string>();
            }
        }

        public static bool TryReadBytes(string path, out byte[] bytes)
        {
            bytes = null;
            try
            {
                if (!File.Exists(path))
                {
                    return false;
                }
                bytes = File.ReadAllBytes(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Written through a sibling temp file so a killed process never leaves a half-written queue
        // entry that the sender would try to parse and discard.
        public static bool TryWriteBytesAtomic(string path, byte[] bytes)
        {
            // The temp name is fixed per target, so two writers to the same path share one temp
            // file.
            string tempPath = path + ".tmp";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(tempPath, bytes);
                // If the process is killed between this delete and the move, only the complete
                // temp file is left, never a truncated target.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                File.Move(tempPath, path);
                return true;
            }
            catch (Exception)
            {
                // Cleanup is best-effort; a leftover .tmp is skipped by QueueFiles because of its
                // extension.
                TryDelete(tempPath);
                return false;
            }
        }

        public static bool TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                // Also true when the file never existed, since nothing is left to remove.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Sorted by name with an ordinal comparer, so the order is stable without parsing a single payload.
        public static string[] QueueFiles()
        {
            try
            {
                if (!Directory.Exists(QueueFolder))
                {
                    return Array.Empty<string>();
                }
                // Only *.json.gz matches, so stray .tmp files never reach the sender.
                string[] files = Directory.GetFiles(QueueFolder, "*" + QueueFileExtension);
                // Ordinal comparison ranks by character code, so "B" sorts before "a" whatever the
                // device culture.
                Array.Sort(files, StringComparer.Ordinal);
                return files;
            }
            catch (Exception)
            {
                return Array.Empty<string>();
            }
        }

        // Removes every queued payload.
        public static void DeleteQueue()
        {
            try
            {
                if (!Directory.Exists(QueueFolder))
                {
                    return;
                }
                // Unlike QueueFiles, this takes every file in the folder, leftover .tmp files
                // included.
                foreach (string file in Directory.GetFiles(QueueFolder))
                {
                    TryDelete(file);
                }
            }
            catch (Exception)
            {
                // Nothing more the caller can do.
            }
        }
    }
}
