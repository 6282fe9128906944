/*
 * Drives a UIEffect from the opening loader each frame: the bar's displayed progress picks a
 * transition rate between the empty and full settings, and the transition rotation advances with
 * real time, so it keeps turning when time scale is 0.
 */
using Coffee.UIEffects;
using UnityEngine;

namespace Boot
{
    public class OpeningHatLoadingEffect : MonoBehaviour
    {
        [SerializeField]
        OpeningSceneLoader _loader;
        [SerializeField]
        UIEffect _effect;

        [Tooltip("Transition rate shown with the bar empty.")]
        [SerializeField, Range(0f, 1f)]
        float _rateAtEmpty = 1f;
        [Tooltip("Transition rate shown with the bar full.")]
        [SerializeField, Range(0f, 1f)]
        float _rateAtFull;
        [Tooltip("Transition rotation added per second of real time.")]
        [SerializeField]
        float _rotationSpeed = 2f;

        void Reset()
        {
            _effect = GetComponent<UIEffect>();
            _loader = FindAnyObjectByType<OpeningSceneLoader>();
        }

        void Update()
        {
            if (_effect == null)
            {
                return;
            }

            var progress = _loader != null ? _loader.DisplayedProgress : 0f;
            // With the defaults 1 and 0, progress 0.25 gives rate 0.75; with no loader the rate
            // rests at the empty value.
            _effect.transitionRate = Mathf.Lerp(_rateAtEmpty, _rateAtFull, progress);
            // Wrapped into 0 to 360: at speed 2, a rotation of 359.5 plus one second becomes 1.5.
            _effect.transitionRotation = Mathf.Repeat(
                _effect.transitionRotation + _rotationSpeed * Time.unscaledDeltaTime, 360f);
        }
    }
}
