/*
 * Plays one looping music track at a time through a single player that is created on first use and
 * kept across scene loads. The static Play and FadeOut calls forward to that instance; Play
 * creates it when needed, while FadeOut does nothing without one. PlayTrack either resumes or
 * re-fades the clip already loaded, or cuts to a new clip starting from silence. Update moves a
 * 0-to-1 fade value toward its target on unscaled time, and ApplyLevel turns that value into the
 * source volume. A fade that reaches zero pauses the source instead of stopping it, so asking for
 * the same clip again resumes where it left off.
 */
using UnityEngine;

namespace Sound
{
    public class MusicPlayer : MonoBehaviour
    {
        private static MusicPlayer _instance;
        /// <summary>
        /// Set once Application.quitting fires; after that Resolve and FadeOut refuse, so no new
        /// host object is created during shutdown.
        /// </summary>
        private static bool _applicationIsQuitting;

        [SerializeField]
        private bool _debug;
        private AudioSource _source;
        private MusicTrack _track;
        private bool _active;
        private bool _paused;
        /// <summary>
        /// _fade is the current 0-to-1 position and _fadeTarget is where Update moves it.
        /// _fadeSeconds is the time for a full sweep: with 2 seconds, each unscaled second moves
        /// _fade by 0.5.
        /// </summary>
        private float _fade;
        private float _fadeTarget;
        private float _fadeSeconds;
        private bool _reportedMissingClip;
        /// <summary>
        /// The owner that last asked for music; FadeOutTrack ignores fades requested by any other
        /// non-null owner.
        /// </summary>
        private Object _owner;

        /// <summary>
        /// Clears the statics when a play session starts, so an instance or quitting flag from an
        /// earlier session does not carry over.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            _instance = null;
            _applicationIsQuitting = false;
        }

        public static void Play(MusicTrack track, Object owner = null)
        {
            var player = Resolve();
            if (player == null) return;
            player.PlayTrack(track, owner);
        }

        /// <summary>
        /// Unlike Play, this never creates a player, because a player that does not exist has
        /// nothing to fade.
        /// </summary>
        public static void FadeOut(float seconds, Object owner = null)
        {
            if (_instance == null || _applicationIsQuitting) return;
            _instance.FadeOutTrack(seconds, owner);
        }

        private static MusicPlayer Resolve()
        {
            if (!Application.isPlaying || _applicationIsQuitting) return null;
            if (_instance != null) return _instance;

            var host = new GameObject("MusicPlayer");
            DontDestroyOnLoad(host);
            _instance = host.AddComponent<MusicPlayer>();
            return _instance;
        }

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Debug.LogError("MUSIC PLAYER : Already instanced");
                // Only the duplicate component is destroyed; its GameObject stays.
                Destroy(this);
                return;
            }

            _instance = this;
            Application.quitting += OnApplicationQuitting;

            _source = gameObject.AddComponent<AudioSource>();
            _source.playOnAwake = false;
            // The source starts silent and looping, and ignoreListenerPause keeps the music
            // audible while AudioListener.pause holds other audio.
            _source.loop = true;
            _source.spatialBlend = 0f;
            _source.priority = 0;
            _source.ignoreListenerPause = true;
            _source.volume = 0f;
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

        private void PlayTrack(MusicTrack track, Object owner)
        {
            if (track == null || !track.IsAuthored)
            {
                // This warning is logged once per player, whichever caller triggers it first.
                if (!_reportedMissingClip)
                {
                    _reportedMissingClip = true;
                    var caller = owner != null ? owner.name : "unknown caller";
                    Debug.LogWarning($"MUSIC PLAYER : {caller} asked for a music track with no clip - nothing plays.", owner);
                }
                return;
            }

            _owner = owner;

            // The requested clip is already loaded, which leads to one of three cases: paused,
            // already at or heading to full level, or partway through a fade-out.
            if (_active && _source.clip == track.Clip)
            {
                if (_paused)
                {
                    Log($"'{track.Clip.name}' resuming at {_source.time:0.0}s", owner);
                    _track = track;
                    _source.outputAudioMixerGroup = track.MixerGroup;
                    _source.UnPause();
                    _paused = false;
                    StartFade(1f, track.FadeInSeconds);
                    return;
                }

                // A target of 1 means the track is already playing or fading in, so neither the
                // fade nor _track changes.
                if (_fadeTarget >= 1f)
                {
                    Log($"'{track.Clip.name}' already playing - nothing to do", owner);
                    return;
                }

                // Reverses a fade-out from its current level instead of restarting the clip.
                Log($"'{track.Clip.name}' fading out - fading back in from {_fade:0.00}", owner);
                _track = track;
                _source.outputAudioMixerGroup = track.MixerGroup;
                StartFade(1f, track.FadeInSeconds);
                return;
            }

            if (_active)
                Log($"'{_source.clip.name}' replaced by '{track.Clip.name}'", owner);
            else
                Log($"'{track.Clip.name}' starting", owner);

            // A different clip, or nothing active, cuts any old clip off at once with no
            // crossfade.
            _source.Stop();
            _track = track;

            _source.clip = track.Clip;
            _source.outputAudioMixerGroup = track.MixerGroup;
            // The level is set to zero before Play so that the first samples heard are silent.
            _fade = 0f;
            ApplyLevel();
            _source.Play();
            _active = true;
            _paused = false;

            StartFade(1f, track.FadeInSeconds);
        }

        private void FadeOutTrack(float seconds, Object owner)
        {
            if (!_active || _paused) return;
            // A fade from an owner other than the one that last asked for music is ignored.
            if (owner != null && _owner != null && owner != _owner) return;
            Log($"'{_source.clip.name}' fading out over {seconds:0.##}s", owner);
            StartFade(0f, seconds);
        }

        private void StartFade(float target, float seconds)
        {
            _fadeTarget = target;
            _fadeSeconds = seconds;
            // A duration of zero or less jumps straight to the target, which also keeps Update
            // from dividing by zero.
            if (seconds <= 0f) SettleFade(target);
        }

        private void Update()
        {
            if (!_active || _paused || Mathf.Approximately(_fade, _fadeTarget)) return;

            // Unscaled time lets fades run while Time.timeScale is 0. At 60 fps with _fadeSeconds
            // 1.5, each frame moves about 0.011, which is roughly 90 frames in all.
            var delta = Time.unscaledDeltaTime / _fadeSeconds;
            var next = Mathf.MoveTowards(_fade, _fadeTarget, delta);
            // Snapping to the exact target through SettleFade is what triggers the pause at zero.
            if (Mathf.Approximately(next, _fadeTarget))
            {
                SettleFade(_fadeTarget);
                return;
            }

            _fade = next;
            ApplyLevel();
        }

        private void SettleFade(float target)
        {
            _fade = target;
            ApplyLevel();
            // Only a fade to zero pauses the source; the clip stays loaded and _active stays true.
            if (target > 0f) return;

            Log($"'{_source.clip.name}' paused at {_source.time:0.0}s", null);
            _source.Pause();
            _paused = true;
        }

        private void ApplyLevel()
        {
            var authored = _track != null ? _track.Volume : 1f;
            // SmoothStep eases both ends of the fade. For example, _fade 0.25 gives 0.156, and
            // with a track Volume of 0.8 the source volume becomes 0.125.
            _source.volume = authored * Mathf.SmoothStep(0f, 1f, _fade);
        }

        private void Log(string message, Object owner)
        {
            if (!_debug) return;
            Debug.Log($"MUSIC PLAYER : {message}", owner);
        }
    }
}
