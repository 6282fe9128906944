// Stand-in for UnityEngine.AudioSource, AudioClip, AudioListener and UnityEngine.Audio.AudioMixer/AudioMixerGroup (Unity engine): source settings kept; no sound is made.
using System.Collections.Generic;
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

        public void Play() { }
        public void Pause() { }
        public void UnPause() { }
        public void Stop() => time = 0f;

        // A one-shot leaves the source's own clip and state alone.
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    // Only the parameters the mixer asset exposes can be set, as in Unity.
    public class AudioMixer : Object
    {
        [SerializeField] List<string> m_ExposedParameters = new List<string>();

        public bool SetFloat(string name, float value) => m_ExposedParameters.Contains(name);
    }
}
