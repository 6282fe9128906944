using System.Collections;

namespace Helpers
{
    /// <summary>
    /// Helpers for UI layout that only settles after the engine's own layout pass.
    /// </summary>
    public static class LayoutRebuildHelper
    {
        /// <summary>
        /// Forces a layout rebuild on the next frame, after content has been laid out by the engine.
        /// </summary>
        public static IEnumerator RebuildNextFrame(UnityEngine.RectTransform root)
        {
            // Must be started as a coroutine; nothing after this line runs until the next frame.
            yield return null;

            // The target may be destroyed during the one-frame wait.
            if (root == null)
            {
                yield break;
            }

            // Pending canvas updates are flushed first so the rebuild measures the latest content.
            UnityEngine.Canvas.ForceUpdateCanvases();
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(root);
        }
    }
}
