/*
 * Debug helper: on each Space press it raycasts through the current event system at the mouse
 * position and logs every hit with its name, depth, sorting order and distance.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using System.Collections.Generic;

public class RaycastDebugger : MonoBehaviour
{
    void Update()
    {
        if (Keyboard.current.spaceKey.wasPressedThisFrame)
        {
            var results = new List<RaycastResult>();
            var pointer = new PointerEventData(EventSystem.current)
            {
                position = Mouse.current.position.ReadValue()
            };

            // The event system returns the hits sorted, so index 0 is the first hit it would pick.
            EventSystem.current.RaycastAll(pointer, results);

            if (results.Count == 0)
            {
                // When nothing is under the pointer, one message is logged and the loop is
                // skipped.
                Debug.Log("Nessun hit");
                return;
            }

            for (int i = 0; i < results.Count; i++)
            {
                var r = results[i];
                Debug.Log(
                    $"[{i}] {r.gameObject.name} " +
                    $"| depth: {r.depth} " +
                    $"| sortingOrder: {r.sortingOrder} " +
                    $"| distance: {r.distance:F2}"
                );
            }
        }
    }
}
