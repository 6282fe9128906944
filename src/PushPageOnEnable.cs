/*
 * Each time this object is enabled, pushes the configured page onto the menu controller; if either
 * reference is unset it logs a warning and pushes nothing.
 */
using UnityEngine;

public class PushPageOnEnable : MonoBehaviour
{
    [SerializeField]
    private MenuController _menuController;
    [SerializeField]
    private Page _pageToPush;

    private void OnEnable()
    {
        if (_menuController == null)
        {
            Debug.LogWarning("MenuController reference is missing. Cannot push page on enable.");
            return;
        }

        if (_pageToPush == null)
        {
            Debug.LogWarning("Page reference is missing. Cannot push page on enable.");
            return;
        }

        _menuController.PushPage(_pageToPush);
    }
}
