/*
 * Serializable data for one music track, which MusicPlayer reads for its clip, mixer routing,
 * level and fade-in time.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace Sound
{
    /// <summary>
    /// One authored music track: what to play, which mixer group it routes through, and its level.
    /// </summary>
    [Serializable]
    public class MusicTrack
    {
        public AudioClip Clip;

        [Tooltip("Which MainAudioMixer group this plays through - Music, so the Music Volume option reaches it. Unset routes straight to Master.")]
        public AudioMixerGroup MixerGroup;

        /// <summary>
        /// When this is false, MusicPlayer logs a warning and plays nothing.
        /// </summary>
        public bool IsAuthored => Clip != null;

        [Range(0f, 1f), Tooltip("Multiplies the clip's authored level. 1 is the clip as it is. The player's Music Volume option is applied by the mixer on top of this, never written here.")]
        public float Volume = 1f;

        /// <summary>
        /// Used for every fade up, including a resume and a reversed fade-out; a value of 0 jumps
        /// straight to full level.
        /// </summary>
        [Min(0f), Tooltip("Seconds to fade in from silence, on unscaled time.")]
        public float FadeInSeconds = 1.5f;

        [Min(0f), Tooltip("Seconds to fade out to silence, on unscaled time.")]
        public float FadeOutSeconds = 1f;
    }
}
