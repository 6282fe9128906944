using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace UI
{
    public class DebugOverlayController : MonoBehaviour
    {
        [SerializeField] private TMP_Text[] _debugTextArray;


        readonly Dictionary<string, int> _labelToIndex = new();
        readonly HashSet<int> _usedIndices = new();

        public void UpdateDebugInfo(string label, string value)
        {
        }

        /// <summary>
        /// Returns the first index not in use, or -1 when every text slot is taken.
        /// </summary>
        int FindFreeIndex()
        {
            for (int i = 0; i < _debugTextArray.Length; i++)
            {
                if (!_usedIndices.Contains(i))
                    return i;
            }

            return -1;
        }
    }
}
