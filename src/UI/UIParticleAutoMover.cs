using UnityEngine;

namespace UI
{
    public class UIParticleAutoMover : MonoBehaviour
    {
        // Start (not Awake) so the container exists before we query it.
        private void Start()
        {
            // Throws if no container exists in any loaded scene.
            transform.SetParent(FindAnyObjectByType<UiParticleContainer>().transform);
            transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        }
    }
}
