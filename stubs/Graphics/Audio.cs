// Stand-in for UnityEngine.AudioSource, AudioClip, AudioListener and UnityEngine.Audio.AudioMixer/AudioMixerGroup (Unity engine): source settings kept; no sound is made,
// but a source knows what it plays: its clip from Play until Pause or Stop (or the clip's end, unless it loops), and each one-shot until
// its clip's length has passed, on unscaled time, at its volume times its mixer group's level. UnityStandIn.AudioOutput lets the host read it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] float m_Length;

        AudioClip() { }

        public float length => m_Length;
    }

    public sealed class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1f;
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] bool m_Loop;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] float m_SpatialBlend;
        [SerializeField] int m_Priority = 128;
        [SerializeField] bool m_IgnoreListenerPause;
        [SerializeField] AudioMixerGroup m_OutputAudioMixerGroup;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set => m_Pitch = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = Mathf.Clamp01(value); }
        public int priority { get => m_Priority; set => m_Priority = Mathf.Clamp(value, 0, 256); }
        public bool ignoreListenerPause { get => m_IgnoreListenerPause; set => m_IgnoreListenerPause = value; }
        public AudioMixerGroup outputAudioMixerGroup { get => m_OutputAudioMixerGroup; set => m_OutputAudioMixerGroup = value; }
        public float time { get; set; }

        bool m_Playing;
        bool m_Paused;
        float m_StartedAt;
        readonly List<(AudioClip clip, float volumeScale, float end)> m_OneShots = new List<(AudioClip, float, float)>();

        public bool isPlaying => Playing().Any();

        public void Play()
        {
            m_Playing = true;
            m_Paused = false;
            m_StartedAt = Time.unscaledTime;
        }

        public void Pause() => m_Paused = m_Playing;
        public void UnPause() => m_Paused = false;

        public void Stop()
        {
            time = 0f;
            m_Playing = m_Paused = false;
        }

        // A one-shot leaves the source's own clip and state alone.
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null)
            {
                m_OneShots.Add((clip, volumeScale, Time.unscaledTime + clip.length / Mathf.Max(pitch, 0.01f)));
            }
        }

        // The clips heard from this source now, each with the level it plays at.
        internal IEnumerable<(AudioClip clip, float volume)> Playing()
        {
            m_OneShots.RemoveAll(shot => Time.unscaledTime >= shot.end);
            var clipOn = m_Playing && !m_Paused && m_Clip != null && (m_Loop || Time.unscaledTime < m_StartedAt + m_Clip.length / Mathf.Max(pitch, 0.01f));
            var level = m_Volume * (m_OutputAudioMixerGroup != null ? m_OutputAudioMixerGroup.Level : 1f);
            var heard = m_OneShots.Select(shot => (shot.clip, level * shot.volumeScale));
            return isActiveAndEnabled ? (clipOn ? heard.Prepend((m_Clip, level)) : heard).ToList() : new List<(AudioClip, float)>();
        }
    }
}

namespace UnityEngine.Audio
{
    // A group names its mixer and the exposed parameters that set its level on its way to the output (its own volume,
    // then its parents').
    public class AudioMixerGroup : Object
    {
        [SerializeField] AudioMixer m_AudioMixer;
        [SerializeField] List<string> m_VolumeParameters = new List<string>();

        // The linear gain of that way.
        internal float Level => m_AudioMixer == null ? 1f : m_VolumeParameters.Aggregate(1f, (level, name) => level * m_AudioMixer.Gain(name));
    }

    // Only the parameters the mixer asset exposes can be set, as in Unity; each keeps its value, in decibels.
    public class AudioMixer : Object
    {
        [SerializeField] List<string> m_ExposedParameters = new List<string>();
        readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            if (!m_ExposedParameters.Contains(name))
            {
                return false;
            }
            m_Values[name] = value;
            return true;
        }

        // A volume parameter as a linear gain (0 dB until set).
        internal float Gain(string name) => m_Values.TryGetValue(name, out var decibels) ? Mathf.Pow(10f, decibels / 20f) : 1f;
    }
}

namespace UnityStandIn
{
    using UnityEngine;

    // Host hook: what a source is heard playing now, each clip with the level it plays at.
    public static class AudioOutput
    {
        public static IEnumerable<(AudioClip clip, float volume)> Playing(AudioSource source) => source.Playing();
    }
}
