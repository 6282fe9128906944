/*
 * Inspector-editable deck size row; the Min attributes keep Threshold at 0 or more and Min and Max
 * at 1 or more in the inspector.
 */
using UnityEngine;

namespace Game
{
    [System.Serializable]
    public struct DeckSizeLimitEntry
    {
        [Min(0)] public int Threshold;
        [Min(1)] public int Min;
        [Min(1)] public int Max;
    }
}
