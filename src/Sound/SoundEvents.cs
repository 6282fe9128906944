/*
 * Offers two parameterless public methods, each of which plays its configured cue through
 * SoundPlayer and names this component in drop logs.
 */
using UnityEngine;

namespace Sound
{

    public class SoundEvents : MonoBehaviour
    {
        [SerializeField]
        private SoundCue _onPickupCue;
        [SerializeField]
        private SoundCue _onAbortDraggingCue;

        public void PlayOnPickupSound()
        {
            SoundPlayer.Play(_onPickupCue, this);
        }

        public void PlayOnAbortDraggingSound()
        {
            SoundPlayer.Play(_onAbortDraggingCue, this);
        }
    }
}
