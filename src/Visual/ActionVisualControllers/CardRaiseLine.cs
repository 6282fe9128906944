using UnityEngine;

namespace Visual.ActionVisualControllers
{
    /// The world line that raised cards rest on.
    public class CardRaiseLine : MonoBehaviour
    {
        /// Set by the line itself when it wakes: the most recently awakened line.
        public static CardRaiseLine Instance { get; private set; }

        private void Awake()
        {
            // Each new line replaces the previous one; a destroyed line is not cleared here.
            Instance = this;
        }
    }
}
