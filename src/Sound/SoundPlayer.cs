using System.Collections.Generic;
using UnityEngine;

namespace Sound
{
    /// <summary>
    /// The one place sound effects get played. Every gameplay and UI sound goes through <see cref="Play"/>.
    ///
    /// A caller states its intent with a SoundCue: what to play, through which mixer, how loud, how it
    /// pitches, and how often. A cue that sets no pitch variation hears no variation.
    ///
    /// Two limits, two different jobs:
    /// - per-cue debounce: configured on the cue, a minimum interval between plays of that cue.
    /// - burst coalescing: the same clip started twice within CoalescingWindow seconds is dropped, unless
    ///   its cue sets AllowDuplicates. A single caller asking twice for the same clip inside the window
    ///   is dropped too.
    ///
    /// A dropped request is silence.
    ///
    /// Voices are AudioSources added to this object, at most MaxVoices of them.
    ///
    /// Voice.ScheduledEnd is measured in unscaled seconds: clip.length divided by the pitch it played at.
    /// While AudioListener.pause holds the voices, TrackGlobalPause adds the pause's unscaled length back
    /// onto every end that was still ahead when the pause began.
    /// </summary>
    public class SoundPlayer : MonoBehaviour
    {
        // A request with nothing free is dropped; each voice ever taken up costs one AudioSource.
        private const int MaxVoices = 16;
        // Drops a same-clip start this close to the previous one - a guard against one clip being
        // triggered twice by unrelated callers at once, not a pacing mechanism.
        private const float CoalescingWindow = 0.05f;
        /// <summary>
        /// How often lapsed debounce entries are swept; between sweeps they sit harmlessly, since a
        /// lapsed entry no longer blocks.
        /// </summary>
        private const float DebouncePruneInterval = 30f;

        private static SoundPlayer _instance;
        private static bool _applicationIsQuitting;

        [SerializeField]
        private bool _debug;

        private readonly List<Voice> _voices = new List<Voice>();
        /// <summary>
        /// Only cues with a positive DebounceSeconds are ever added here.
        /// </summary>
        private readonly Dictionary<SoundCue, float> _lastPlayedByCue = new Dictionary<SoundCue, float>();
        /// <summary>
        /// Never pruned; it grows by one entry per distinct clip played.
        /// </summary>
        private readonly Dictionary<AudioClip, float> _lastStartedByClip = new Dictionary<AudioClip, float>();

        private bool _wasPaused;
        private float _pauseStartedAt;
        private float _nextDebouncePruneAt;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            _instance = null;
            _applicationIsQuitting = false;
        }

        public static void Play(SoundCue cue, Object owner = null)
        {
            if (cue == null || !cue.IsAuthored) return;

            var player = Resolve();
            if (player == null) return;
            player.PlayCue(cue, owner);
        }

        private static SoundPlayer Resolve()
        {
            if (!Application.isPlaying || _applicationIsQuitting) return null;
            if (_instance != null) return _instance;

            var host = new GameObject("SoundPlayer");
            DontDestroyOnLoad(host);
            _instance = host.AddComponent<SoundPlayer>();
            return _instance;
        }

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Debug.LogError("SOUND PLAYER : Already instanced");
                Destroy(this);
                return;
            }

            _instance = this;
            Application.quitting += OnApplicationQuitting;
        }

        private void OnDestroy()
        {
            Application.quitting -= OnApplicationQuitting;
            if (_instance == this) _instance = null;
        }

        private static void OnApplicationQuitting()
        {
            _applicationIsQuitting = true;
        }

        private void Update()
        {
            TrackGlobalPause();
            PruneDebounceEntries();
        }

        private void TrackGlobalPause()
        {
            // AudioListener.pause holds the voices mid-clip; when it lifts, every scheduled end that was
            // still ahead when the pause began is pushed back by the pause's unscaled length.
            bool paused = AudioListener.pause;
            // Only edges matter: the start time is taken when the pause begins and consumed when
            // it ends.
            if (paused && !_wasPaused)
            {
                _pauseStartedAt = Time.unscaledTime;
            }
            else if (!paused && _wasPaused)
            {
                // Unscaled time, so a pause under timeScale 0 is still measured in real seconds.
                float pausedDuration = Time.unscaledTime - _pauseStartedAt;
                for (int i = 0; i < _voices.Count; i++)
                {
                    // Voices that had already finished before the pause stay free.
                    if (_voices[i].ScheduledEnd > _pauseStartedAt) _voices[i].ScheduledEnd += pausedDuration;
                }
            }
            _wasPaused = paused;
        }

        private void PruneDebounceEntries()
        {
            // Gated so the scan and its temporary list run once per interval, not every frame.
            if (Time.unscaledTime < _nextDebouncePruneAt) return;
            _nextDebouncePruneAt = Time.unscaledTime + DebouncePruneInterval;

            // Entries whose debounce window has lapsed are dropped, so the dictionary does not keep
            // growing for the whole session.
            var stale = new List<SoundCue>();
            foreach (var entry in _lastPlayedByCue)
            {
                if (Time.unscaledTime - entry.Value > entry.Key.DebounceSeconds) stale.Add(entry.Key);
            }
            for (int i = 0; i < stale.Count; i++) _lastPlayedByCue.Remove(stale[i]);
        }

        private void PlayCue(SoundCue cue, Object owner)
        {
            float now = Time.unscaledTime;

            // Order matters: a dropped request records no time, so neither window is extended by
            // requests it rejected.
            if (IsWithinCueDebounce(cue, now))
            {
                LogDropped(cue, owner, "its own debounce window");
                return;
            }

            if (IsWithinCoalescingWindow(cue, now))
            {
                LogDropped(cue, owner, "the coalescing window - the same clip started moments ago");
                return;
            }

            var voice = TakeFreeVoice();
            if (voice == null)
            {
                LogDropped(cue, owner, $"no free voice ({MaxVoices} in use)");
                return;
            }

            float pitch = ResolvePitch(cue);
            voice.Source.outputAudioMixerGroup = cue.MixerGroup;
            voice.Source.pitch = pitch;
            // PlayOneShot lets a reused source carry a new clip without cutting off its mixer
            // settings; the voice is free again once ScheduledEnd passes.
            voice.Source.PlayOneShot(cue.Clip, cue.Volume);
            // The clip's length divided by the pitch it plays at is how long it occupies the voice.
            voice.ScheduledEnd = now + cue.Clip.length / pitch;

            if (cue.DebounceSeconds > 0f) _lastPlayedByCue[cue] = now;
            // Every start is recorded, AllowDuplicates or not, so a non-duplicate cue sharing the
            // clip is still coalesced.
            _lastStartedByClip[cue.Clip] = now;
        }

        private bool IsWithinCueDebounce(SoundCue cue, float now)
        {
            if (cue.DebounceSeconds <= 0f) return false;
            return _lastPlayedByCue.TryGetValue(cue, out float lastPlayed) && now - lastPlayed < cue.DebounceSeconds;
        }

        private bool IsWithinCoalescingWindow(SoundCue cue, float now)
        {
            if (cue.AllowDuplicates) return false;
            return _lastStartedByClip.TryGetValue(cue.Clip, out float lastStarted) && now - lastStarted < CoalescingWindow;
        }

        private static float ResolvePitch(SoundCue cue)
        {
            // Kept above zero, so a voice never stalls and its scheduled end stays finite.
            float pitch = Mathf.Max(cue.Pitch, 0.01f);
            if (cue.PitchVariation <= 0f) return pitch;

            // Variation scales the pitch rather than adding to it: 2 with 0.25 gives 1.5 to 2.5.
            return pitch * Random.Range(1f - cue.PitchVariation, 1f + cue.PitchVariation);
        }

        private Voice TakeFreeVoice()
        {
            // While paused, existing voices are held mid-clip, so none is reused; only a fresh voice can
            // be taken up.
            if (!AudioListener.pause)
            {
                float now = Time.unscaledTime;
                for (int i = 0; i < _voices.Count; i++)
                {
                    // The first voice past its end is reused, so low indices are recycled first.
                    if (now >= _voices[i].ScheduledEnd) return _voices[i];
                }
            }

            // Voices are never removed, so the list only grows, up to MaxVoices sources.
            if (_voices.Count >= MaxVoices) return null;

            var source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.loop = false;
            source.spatialBlend = 0f;

            var voice = new Voice {Source = source, ScheduledEnd = 0f};
            _voices.Add(voice);
            return voice;
        }

        private void LogDropped(SoundCue cue, Object owner, string reason)
        {
            if (!_debug) return;

            string caller = owner != null ? owner.name : "unknown caller";
            Debug.Log($"SOUND PLAYER : dropped '{cue.Clip.name}' from {caller} - {reason}", owner);
        }

        private class Voice
        {
            public AudioSource Source;
            public float ScheduledEnd;
        }
    }
}
