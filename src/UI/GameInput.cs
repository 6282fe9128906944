/*
 * Casts a ray from the main camera through the pointer, trying the mouse before the touchscreen.
 * With neither device present, the ray passes through screen point zero, the bottom-left corner.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace UI
{
    public class GameInput : MonoBehaviour
    {
        public static Ray GetPointerRay()
        {
            if (Mouse.current != null)
            {
                Vector2 position = Mouse.current.position.ReadValue();
                return Camera.main.ScreenPointToRay(position);
            }
            else if (Touchscreen.current != null)
            {
                Vector2 position = Touchscreen.current.position.ReadValue();
                return Camera.main.ScreenPointToRay(position);
            }
            else
            {
                return Camera.main.ScreenPointToRay(Vector2.zero);
            }
        }
    }
}
