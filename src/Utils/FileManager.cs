using System;
using System.IO;
using UnityEngine;

namespace Utils
{
    // Every save file goes through here. Paths are '/'-separated and relative to
    // Application.persistentDataPath. A failed read, write or delete returns false and is logged;
    // it never throws into gameplay.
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

        // Content stays null on a missing file and on a read error alike.
        public static bool LoadFromFile(string relativePath, out string content)
        {
            content = null;
            string path = FullPath(relativePath);
            try
            {
                if (!File.Exists(path))
                {
                    return false;
                }
                content = File.ReadAllText(path);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"FILE_MANAGER : cannot read {path}: {e.Message}");
                return false;
            }
        }

        // Written as UTF-8 without a BOM, through a sibling temp file, so a killed process never
        // leaves a half-written save. The folders on the way are created.
        public static bool WriteToFile(string relativePath, string content)
        {
            string path = FullPath(relativePath);
            string tempPath = path + ".tmp";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(tempPath, content ?? string.Empty, new System.Text.UTF8Encoding(false));
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                File.Move(tempPath, path);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"FILE_MANAGER : cannot write {path}: {e.Message}");
                try
                {
                    File.Delete(tempPath);
                }
                catch (Exception)
                {
                    // A leftover .tmp is overwritten by the next write.
                }
                return false;
            }
        }

        // Also true when the file never existed, since nothing is left to remove.
        public static bool Delete(string relativePath)
        {
            string path = FullPath(relativePath);
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"FILE_MANAGER : cannot delete {path}: {e.Message}");
                return false;
            }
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
