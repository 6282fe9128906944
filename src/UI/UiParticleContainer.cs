/*
 * Empty marker component; UIParticleAutoMover finds it by type and reparents itself under it.
 */
using UnityEngine;

namespace UI
{
    public class UiParticleContainer : MonoBehaviour
    {
    }
}
