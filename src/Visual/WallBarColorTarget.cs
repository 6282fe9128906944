using Settings;
using UnityEngine;

namespace Visual
{
    // KISS/SRP: substitutes the material of a bar node by the one the player
    // picked for its bar kind (HP/AP) — see Settings.WallBarColors.
    [RequireComponent(typeof(Renderer))]
    public class WallBarColorTarget : MonoBehaviour
    {
        [SerializeField] private WallBarKind _kind;

        private void Awake()
        {
            Renderer render = GetComponent<Renderer>();
            // Receives the current shared material as the fallback, and the result replaces it for
            // every user of this renderer.
            render.sharedMaterial = WallBarColors.MaterialFor(_kind, render.sharedMaterial);
        }
    }
}
