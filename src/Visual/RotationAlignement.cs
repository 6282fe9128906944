using UnityEngine;

namespace Visual
{
    public class RotationAlignement : MonoBehaviour
    {
        [SerializeField] private bool _onlyOnStart;

        void Start()
        {
            // Forces the world rotation to identity, whatever the parent's rotation.
            transform.rotation = Quaternion.identity;
        }

        void Update()
        {
            // When true, the alignment is applied only once, in Start.
            if(_onlyOnStart) return; // Do nothing if only on start is true

            transform.rotation = Quaternion.identity;
        }
    }
}
