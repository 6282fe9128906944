using System;
using System.IO;
using Telemetry;
using UnityEngine;

namespace Utils
{
    // Every save file goes through here. Paths are '/'-separated and relative to
    // Application.persistentDataPath. The file work is TelemetryPaths': a failed read, write or
    // delete returns false and is logged; it never throws into gameplay.
    public static class FileManager
    {
        public static string FullPath(string relativePath)
        {
            return Path.Combine(Application.persistentDataPath, relativePath);
        }

        public static bool Exists(string relativePath)
        {
            return File.Exists(FullPath(relativePath));
        }

        // Content stays null on a missing file and on a read error alike; only the error is logged.
        public static bool LoadFromFile(string relativePath, out string content)
        {
            string path = FullPath(relativePath);
            if (TelemetryPaths.TryReadText(path, out content))
            {
                return true;
            }
            if (File.Exists(path))
            {
                Debug.LogError($"FILE_MANAGER : cannot read {path}");
            }
            return false;
        }

        // Written as UTF-8 without a BOM, through a sibling temp file, and the folders on the way
        // are created.
        public static bool WriteToFile(string relativePath, string content)
        {
            string path = FullPath(relativePath);
            if (TelemetryPaths.TryWriteText(path, content))
            {
                return true;
            }
            Debug.LogError($"FILE_MANAGER : cannot write {path}");
            return false;
        }

        // Also true when the file never existed.
        public static bool Delete(string relativePath)
        {
            string path = FullPath(relativePath);
            if (TelemetryPaths.TryDelete(path))
            {
                return true;
            }
            Debug.LogError($"FILE_MANAGER : cannot delete {path}");
            return false;
        }

        // Removes the folder with everything in it. Also true when the folder never existed.
        public static bool DeleteFolder(string relativePath)
        {
            string path = FullPath(relativePath);
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"FILE_MANAGER : cannot delete the folder {path}: {e.Message}");
                return false;
            }
        }
    }
}
