using UnityEngine;

namespace UI
{
    /// <summary>
    /// Only use for text live preview in Editor
    /// </summary>
    [DefaultExecutionOrder(-32000)]
    public class EditorSample : MonoBehaviour
    {
        /// <summary>
        /// The lowest execution order makes this run before other Awakes, so the preview object is
        /// gone before play logic sees it.
        /// </summary>
        private void Awake()
        {
            Destroy(gameObject);
        }
    }
}
