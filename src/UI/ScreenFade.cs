using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// One fade-to-black module, so every path into a gameplay state plays its transition the same way rather
    /// than each carrying its own overlay. The switch is the work the fade covers: it runs only once the overlay
    /// has fully covered the screen.
    /// </summary>
    public class ScreenFade : MonoBehaviour
    {
        public const float DefaultFadeInSeconds = 0.2f;

        public const float DefaultFadeOutSeconds = 0.2f;

        // Sorted above the other screen canvases.
        private const int SortingOrder = 32000;

        // How long the fade holds at full black waiting for a menu to be reported before fading back anyway.
        private const float MenuWaitTimeoutSeconds = 10f;

        private static ScreenFade _instance;

        private static bool _menuShown;

        private CanvasGroup _group;

        private Coroutine _running;

        public static bool IsFading
        {
            // A destroyed instance counts as not fading, since Unity's null check covers destroyed
            // objects.
            get { return _instance != null && _instance._running != null; }
        }

        // Cleared per domain, so a fade cancelled mid-play cannot leak into the next session.
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            _instance = null;
            _menuShown = false;
        }

        /// <summary>
        /// Fades to black, runs the switch while the screen is covered, then fades back in. Returns false when a
        /// fade is already playing - the second request is dropped, never queued.
        /// </summary>
        public static bool Play(Action atBlack, float fadeInSeconds = DefaultFadeInSeconds, float fadeOutSeconds = DefaultFadeOutSeconds)
        {
            // Wraps the action as a switch that always succeeds, with no wait for a menu.
            return Play(() => { atBlack?.Invoke(); return true; }, false, fadeInSeconds, fadeOutSeconds);
        }

        /// <summary>
        /// The switch may decline by returning false; a declined switch skips the wait for a menu.
        /// With <paramref name="waitForMenu"/>, the fade holds at black until <see cref="MenuShown"/> is called
        /// or <see cref="MenuWaitTimeoutSeconds"/> has passed.
        /// </summary>
        public static bool Play(Func<bool> atBlack, bool waitForMenu, float fadeInSeconds = DefaultFadeInSeconds, float fadeOutSeconds = DefaultFadeOutSeconds)
        {
            // Created on first use. This call may build the whole canvas.
            ScreenFade fade = Ensure();

            if (fade._running != null)
            {
                return false;
            }

            fade._running = fade.StartCoroutine(fade.Run(atBlack, waitForMenu, fadeInSeconds, fadeOutSeconds));
            return true;
        }

        /// <summary>Reports that a menu opened. Static, because the menu machinery holds no reference to
        /// whatever started the fade.</summary>
        public static void MenuShown()
        {
            _menuShown = true;
        }

        private static ScreenFade Ensure()
        {
            if (_instance != null)
            {
                return _instance;
            }

            GameObject host = new GameObject("ScreenFade", typeof(RectTransform));
            // Survives scene loads, so a switch that loads a scene does not destroy the fade
            // mid-play.
            DontDestroyOnLoad(host);

            Canvas canvas = host.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.overrideSorting = true;
            canvas.sortingOrder = SortingOrder;
            host.AddComponent<GraphicRaycaster>();

            Image black = new GameObject("Black", typeof(RectTransform)).AddComponent<Image>();
            black.transform.SetParent(host.transform, false);
            RectTransform rect = black.rectTransform;
            // Stretched to the full canvas with zero offsets, so it covers any resolution.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            black.color = Color.black;

            // The overlay blocks clicks while it covers the screen.
            black.raycastTarget = true;

            _instance = host.AddComponent<ScreenFade>();
            _instance._group = host.AddComponent<CanvasGroup>();
            // Starts transparent, which also disables the canvas until a fade begins.
            _instance.SetAlpha(0f);

            return _instance;
        }

        private IEnumerator Run(Func<bool> atBlack, bool waitForMenu, float fadeInSeconds, float fadeOutSeconds)
        {
            // Reset before fading in, so each fade starts from clear.
            SetAlpha(0f);

            yield return Fade(0f, 1f, fadeInSeconds);

            // The flag is cleared when the wait starts, so a menu reported before the switch cannot release it.
            _menuShown = false;

            bool switched = false;
            try
            {
                // A null switch counts as done. A throwing switch is logged and counts as
                // declined, so it skips the menu wait and the screen still fades back.
                switched = atBlack == null || atBlack();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }

            if (waitForMenu && switched)
            {
                // BOUNDED : anything that prevents the menu from showing would otherwise hold the screen black.
                for (float waited = 0f; !_menuShown && waited < MenuWaitTimeoutSeconds; waited += Time.unscaledDeltaTime)
                {
                    yield return null;
                }

                if (!_menuShown)
                {
                    Debug.LogWarning(string.Format("SCREEN FADE : no menu shown {0}s after the switch - fading back anyway.", MenuWaitTimeoutSeconds));
                }
            }

            // ONE FRAME AT BLACK first, so something the switch left half-spawned is never on screen for an instant.
            yield return null;

            yield return Fade(1f, 0f, fadeOutSeconds);

            // Forces exact zero, so the canvas ends disabled whatever the last frame's rounding.
            SetAlpha(0f);
            _running = null;
        }

        // UNSCALED : the fade must finish even while game time is stopped.
        private IEnumerator Fade(float from, float to, float seconds)
        {
            // Zero or negative length jumps straight to the target with no frame spent.
            if (seconds <= 0f)
            {
                SetAlpha(to);
                yield break;
            }

            for (float elapsed = 0f; elapsed < seconds; elapsed += Time.unscaledDeltaTime)
            {
                // For example, 0.1 s into a 0.2 s fade-in the alpha is 0.5.
                SetAlpha(Mathf.Lerp(from, to, elapsed / seconds));
                yield return null;
            }

            SetAlpha(to);
        }

        private void SetAlpha(float alpha)
        {
            _group.alpha = alpha;

            // A transparent full-screen image must not eat clicks, so the canvas is disabled at zero alpha.
            bool blocksRaycasts = alpha > 0f;
            _group.blocksRaycasts = blocksRaycasts;
            // Disabling the canvas also stops its GraphicRaycaster from taking clicks.
            GetComponent<Canvas>().enabled = blocksRaycasts;
        }

        // A coroutine stops with its object, so a fade cut short must not leave the instance marked as running.
        private void OnDisable()
        {
            // Any later Play then starts fresh instead of being rejected forever.
            _running = null;
        }
    }
}
