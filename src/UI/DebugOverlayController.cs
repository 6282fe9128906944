/*
 * Shows labelled debug values on a fixed set of text lines. A label takes the lowest free line
 * when it first gets a non-empty value, and releases that line when its value becomes empty. When
 * every line is taken, new labels are dropped without notice.
 */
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
            // A label keeps the line it was first given; an empty value clears the line and frees it.
            if (!_labelToIndex.TryGetValue(label, out int index))
            {
                // An empty value for an unknown label has nothing to clear, so it returns without
                // taking a line.
                index = string.IsNullOrEmpty(value) ? -1 : FindFreeIndex();
                if (index < 0) return;
                _labelToIndex[label] = index;
                _usedIndices.Add(index);
            }

            if (string.IsNullOrEmpty(value))
            {
                _labelToIndex.Remove(label);
                _usedIndices.Remove(index);
            }
            // For example, label "fps" with value "60" writes "fps: 60"; an empty value blanks the
            // line.
            _debugTextArray[index].text = string.IsNullOrEmpty(value) ? string.Empty : label + ": " + value;
        }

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
