using UnityEngine;

namespace Game.Save
{
    /// <summary>
    /// Paths are stored relative to a tile root so they stay valid after the tile is
    /// re-instantiated elsewhere.
    /// </summary>
    public static class RunSnapshotPath
    {
        // Slash-joined child names, excluding the root's own name, so an
        // empty path means the root itself. Null only when the target is
        // not a descendant of the root.
        public static string Build(Transform root, Transform target)
        {
            if (root == null || target == null)
            {
                return null;
            }

            if (target == root)
            {
                return string.Empty;
            }

            System.Collections.Generic.List<string> segments = new System.Collections.Generic.List<string>();
            Transform current = target;
            // Walks upward until it hits the root; reaching null means the target was never under
            // it.
            while (current != null && current != root)
            {
                segments.Add(current.name);
                current = current.parent;
            }

            if (current == null)
            {
                return null;
            }

            segments.Reverse();
            return string.Join("/", segments);
        }

        public static GameObject Resolve(Transform root, string path)
        {
            if (root == null || path == null)
            {
                return null;
            }

            // Transform.Find would not return the root for an empty path, so the empty path is
            // handled here first.
            if (path.Length == 0)
            {
                return root.gameObject;
            }

            Transform target = root.Find(path);
            return target != null ? target.gameObject : null;
        }
    }
}
