/*
 * Plays one cue picked at random from its list, either on request or, when _playOnEnable is set,
 * each time the component is enabled.
 */
using UnityEngine;

namespace Sound
{
    public class RandomAudioPlayer : MonoBehaviour
    {
        [SerializeField]
        private SoundCue[] _cues;
        [SerializeField]
        private bool _playOnEnable;


        private void OnEnable()
        {
            if (_playOnEnable)
            {
                PlayRandomSound();
            }
        }

        public void PlayRandomSound()
        {
            if (_cues == null || _cues.Length == 0) return;

            // The integer Random.Range excludes its upper bound, so the index always stays in
            // range.
            SoundPlayer.Play(_cues[Random.Range(0, _cues.Length)], this);
        }
    }
}
