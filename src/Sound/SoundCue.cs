/*
 * Serializable settings for one sound effect that SoundPlayer reads: the clip, its mixer group,
 * its level, its pitch and random spread, and two rate limits.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace Sound
{
    [Serializable]
    public class SoundCue
    {
        public AudioClip Clip;

        /// <summary>
        /// SoundPlayer.Play returns at once for a cue without a clip.
        /// </summary>
        public bool IsAuthored => Clip != null;

        [Tooltip("Which MainAudioMixer group this plays through - Ui or Tile. Unset routes straight to Master, which is right for sounds belonging to neither.")]
        public AudioMixerGroup MixerGroup;

        [Range(0f, 1f), Tooltip("Multiplies the clip's authored level. 1 is the clip as it is.")]
        public float Volume = 1f;

        /// <summary>Playback pitch; carries speed too, exactly as Unity's AudioSource.pitch does.</summary>
        [Range(0.1f, 3f), Tooltip("Playback pitch, which is also playback speed: 0.58 plays the clip lower and slower, 2 plays it an octave up and twice as fast. 1 is the clip as recorded.")]
        public float Pitch = 1f;

        /// <summary>
        /// The spread is a fraction of Pitch. Pitch 2 with a variation of 0.1 draws between 1.8 and
        /// 2.2, and the voice stays busy for the clip length divided by that draw.
        /// </summary>
        [Range(0f, 0.5f), Tooltip("Symmetric random range around Pitch, drawn fresh on every play. 0 plays at exactly Pitch every time.")]
        public float PitchVariation;

        /// <summary>Rate-limit window. 0 disables it, leaving only the player's burst coalescing.</summary>
        [Tooltip("This cue plays at most once per this many seconds; requests inside the window are dropped. Rate limiting for a sound that can legitimately be triggered in a burst - not the same thing as the player's coalescing window, which is much shorter and guards against one clip being started twice at once by unrelated callers.")]
        public float DebounceSeconds;

        /// <summary>
        /// Coalescing is keyed by clip, not by cue, so two cues that share a clip drop each other
        /// unless the later request's cue sets this.
        /// </summary>
        [Tooltip("Exempts this cue from the player's coalescing window, so it can stack with another play of the same clip. For a sound that is meant to pile up.")]
        public bool AllowDuplicates;
    }
}
