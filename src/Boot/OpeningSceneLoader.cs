/*
 * Start runs localization setup and then the scene load in sequence; both coroutines only write
 * _target, while Update eases _displayed toward it and draws the bar and percent through
 * ApplyProgress. The load coroutine waits for _displayed to reach 1, fades the listed graphics,
 * and only then allows scene activation. DisplayedProgress exposes the eased value to other
 * components such as the hat effect.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Boot
{
    // Opening splash screen: shows a progress bar while beginning the slow Localization init,
    // then loads the full dungeon scene asynchronously. The bar moves in two parts, ends monotonic,
    // and waits at 100% until the scene is fully loaded.
    public class OpeningSceneLoader : MonoBehaviour
    {
        // With allowSceneActivation off, AsyncOperation.progress stops at 0.9
        const float SceneLoadedProgress = 0.9f;

        [SerializeField]
        string _sceneName = "DungeonScene";

        [Tooltip("Filled by its anchors: anchorMax.x is the progress, so a sliced sprite keeps its corners.")]
        [SerializeField]
        RectTransform _fill;
        [SerializeField]
        TMP_Text _percentText;

        [Tooltip("Share of the bar given to localization initialization; the scene load takes the rest.")]
        [SerializeField, Range(0f, 1f)]
        float _localizationShare = 0.2f;
        [Tooltip("Fastest the bar may move, in full bars per second of real time.")]
        [SerializeField, Min(0.01f)]
        float _barSpeed = 1.5f;
        [Tooltip("Faded to transparent once the bar is full, before the switch.")]
        [SerializeField]
        Graphic[] _fadeOutGraphics;
        [Tooltip("Seconds of real time the fade takes; 0 switches as soon as 100% has been shown.")]
        [SerializeField, Min(0f)]
        float _fadeOutDuration = 0.4f;

        /// <summary>
        /// Goal written by the coroutines; _displayed is what is drawn and trails it.
        /// </summary>
        float _target;
        float _displayed;
        /// <summary>
        /// Starts at -1 so the first ApplyProgress call, at 0%, always writes the text.
        /// </summary>
        int _shownPercent = -1;

        public float DisplayedProgress => _displayed;

        void Awake()
        {
            // Draws an empty bar before the first frame.
            ApplyProgress(0f);
        }

        IEnumerator Start()
        {
            yield return InitializeLocalization();
            yield return LoadScene();
        }

        void Update()
        {
            // Never moves backward, since the goal passed is at least the current value, and gains
            // at most _barSpeed per real second: at 1.5 and a 0.1 s frame it gains up to 0.15.
            _displayed = Mathf.MoveTowards(_displayed,
                Mathf.Max(_displayed, _target), _barSpeed * Time.unscaledDeltaTime);
            ApplyProgress(_displayed);
        }

        IEnumerator InitializeLocalization()
        {
            var operation = LocalizationSettings.InitializationOperation;
            // An invalid handle skips the wait; percent complete maps into the first share, so 0.5
            // with a share of 0.2 gives 0.1.
            while (operation.IsValid() && !operation.IsDone)
            {
                _target = _localizationShare * operation.PercentComplete;
                yield return null;
            }

            // Failure is logged but the load still goes ahead, and the goal is set to the full
            // localization share either way.
            if (!operation.IsValid() || operation.Status != AsyncOperationStatus.Succeeded)
            {
                Debug.LogError($"OpeningSceneLoader : localization initialization failed, loading {_sceneName} anyway. {(operation.IsValid() ? operation.OperationException : null)}");
            }

            _target = _localizationShare;
        }

        IEnumerator LoadScene()
        {
            if (!Application.CanStreamedLevelBeLoaded(_sceneName))
            {
                Debug.LogError($"OpeningSceneLoader : scene '{_sceneName}' is not in the build scene list.");
                // Without the scene the coroutine ends here, leaving the bar at the localization
                // share.
                yield break;
            }

            var load = SceneManager.LoadSceneAsync(_sceneName, LoadSceneMode.Single);
            // Holding activation keeps the new scene from replacing this one until the bar and
            // fade have finished.
            load.allowSceneActivation = false;

            while (load.progress < SceneLoadedProgress)
            {
                // Maps load progress into the remaining share: share 0.2 and progress 0.45 give
                // 0.2 + 0.8 × 0.5 = 0.6.
                _target = _localizationShare + (1f - _localizationShare) * Mathf.Clamp01(load.progress / SceneLoadedProgress);
                yield return null;
            }

            _target = 1f;
            // Waits on the eased bar rather than the load, so 100% is actually reached on screen.
            while (_displayed < 1f)
            {
                yield return null;
            }

            // Let one full 100% frame render before fading & switching
            yield return null;

            yield return FadeOut();

            load.allowSceneActivation = true;
        }

        IEnumerator FadeOut()
        {
            // Zero duration or nothing to fade goes straight on to activation.
            if (_fadeOutDuration <= 0f || _fadeOutGraphics == null || _fadeOutGraphics.Length == 0)
            {
                yield break;
            }

            for (var elapsed = 0f; elapsed < _fadeOutDuration; elapsed += Time.unscaledDeltaTime)
            {
                // Linear fade: with a 0.4 s duration, 0.1 s elapsed gives alpha 0.75.
                SetFadeAlpha(1f - elapsed / _fadeOutDuration);
                yield return null;
            }
            // The loop stops before elapsed reaches the duration, so full transparency is set
            // explicitly.
            SetFadeAlpha(0f);

            // Let the fully transparent frame render before the scene switch
            yield return null;
        }

        void SetFadeAlpha(float alpha)
        {
            foreach (var graphic in _fadeOutGraphics)
            {
                // Scene may unload the graphics during the fade, the Unity null check catches it
                if (graphic != null)
                {
                    graphic.canvasRenderer.SetAlpha(alpha);
                }
            }
        }

        void ApplyProgress(float progress)
        {
            if (_fill != null)
            {
                _fill.anchorMax = new Vector2(progress, _fill.anchorMax.y);
            }

            // Floors, so 0.999 shows 99% and 100% appears only at exactly 1; the text is rewritten
            // only when the whole percent changes.
            var percent = Mathf.FloorToInt(progress * 100f);
            if (_percentText != null && percent != _shownPercent)
            {
                _shownPercent = percent;
                _percentText.text = $"{percent}%";
            }
        }
    }
}
