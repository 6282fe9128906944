/*
 * Shows one object of a list at a time: Switch steps an index by a delta with wraparound, SwitchTo
 * activates only that entry and reports its name through a string UnityEvent, and Awake starts on
 * the first entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Renrotia
{
    [System.Serializable]
    public class UnityEventString : UnityEvent<string>
    {
    }

    public class ObjectsSwitcher : MonoBehaviour
    {
        public UnityEventString outputName;
        public List<GameObject> list;

        int index;

        public void Switch(int delta)
        {
            index += delta;
            // Past the end goes to the first entry and before the start to the last: with 3 items,
            // index 2 plus 1 gives 0.
            if (index > list.Count - 1)
            {
                index = 0;
            }
            if (index < 0)
            {
                index = list.Count - 1;
            }
            SwitchTo(index);
        }

        void SwitchTo(int _index)
        {
            for (var i = 0; i < list.Count; i++)
            {
                list[i].SetActive(i == _index);
            }
            outputName?.Invoke(list[_index].name);
        }

        public void Awake()
        {
            SwitchTo(0);
        }
    }
}
