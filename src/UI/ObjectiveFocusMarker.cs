/*
 * Keeps a shared arrow on a UI canvas pointed at a world-space target by projecting the target's
 * position into the parent rectangle each frame. Callers use the static Show, which creates the
 * instance from a prefab on first use and then re-aims it. Present resets the timers, and Animate
 * places, scales and fades the arrow. LateUpdate hides the arrow if its target is gone or
 * inactive, or when the hold time runs out after the board stops auto-focusing. Game start,
 * next-level start and game end events hide it too.
 */
using Dungeon;
using Events;
using Managers;
using UnityEngine;

namespace UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasGroup))]
    public class ObjectiveFocusMarker : MonoBehaviour
    {
        // World units between the target's feet (its position) and the arrow's tip.
        [Tooltip("World units between the target's feet (its position) and the arrow's tip.")]
        [SerializeField] private float _heightAboveTarget;

        /// <summary>
        /// The hold only counts while the board is not auto-focusing, and its last _fadeOutSeconds
        /// are the fade-out. With the defaults, the arrow is fully visible until 1.7 s of hold and
        /// reaches zero at 2 s.
        /// </summary>
        [Tooltip("Seconds the arrow stays once the board has stopped, fade-out included.")]
        [SerializeField] private float _holdSeconds = 2f;
        /// <summary>
        /// Fade-in also drives the scale: over the same time Animate grows the arrow from 40% to
        /// full size. A value of zero or less skips either fade.
        /// </summary>
        [SerializeField] private float _fadeInSeconds = 0.15f;
        [SerializeField] private float _fadeOutSeconds = 0.3f;

        [Tooltip("Relative size change of the pulse (0.15 = from 85% to 115%).")]
        [SerializeField] private float _pulseAmplitude = 0.15f;
        [Tooltip("Pulses per second.")]
        [SerializeField] private float _pulseFrequency = 2.5f;
        [Tooltip("Up and down movement of the arrow, in canvas units, at the pulse's frequency.")]
        [SerializeField] private float _bobDistance = 8f;
        [Tooltip("Canvas units the arrow is moved by on screen, after the projection. Negative lowers it: the sprite's glow leaves a transparent margin under the visible tip, which this takes back.")]
        [SerializeField] private float _tipScreenOffset = -16f;

        /// <summary>
        /// Reused by every Show. It stays assigned while Hide has it disabled, so later calls
        /// re-present it instead of creating another. Once destroyed, Unity's null comparison makes
        /// Show build a new one.
        /// </summary>
        private static ObjectiveFocusMarker _instance;
        /// <summary>
        /// Shared by all calls, so the missing-prefab warning is logged at most once.
        /// </summary>
        private static bool _missingPrefabLogged;

        private RectTransform _rect;
        private CanvasGroup _canvasGroup;
        private Canvas _canvas;
        private Transform _target;
        private float _elapsed;
        private float _holdElapsed;

        public static void Show(ObjectiveFocusMarker prefab, RectTransform parent, Transform target)
        {
            // A null target or parent returns without touching an arrow that is already shown.
            if (target == null || parent == null)
            {
                return;
            }

            if (_instance == null)
            {
                // Without a prefab there is nothing to display; the warning is logged only once.
                if (prefab == null)
                {
                    if (!_missingPrefabLogged)
                    {
                        _missingPrefabLogged = true;
                        Debug.LogWarning("ObjectiveFocusMarker: the objective row has no focus marker prefab - no arrow is shown. Run Tools/Claude/Objective Focus Marker/Apply Content.");
                    }
                    return;
                }
                // The instance goes under the parent given to the first call. Later calls with
                // another parent still reuse it where it is.
                _instance = Instantiate(prefab, parent, false);
                // Drops the "(Clone)" suffix that Unity adds to instantiated objects.
                _instance.name = prefab.name;
            }
            _instance.Present(target);
        }

        /// <summary>
        /// The arrow neither blocks raycasts nor takes input, so clicks reach the row beneath it.
        /// The subscriptions are made here rather than in OnEnable, so they outlive Hide
        /// deactivating the object. They are removed only in OnDestroy.
        /// </summary>
        private void Awake()
        {
            _rect = (RectTransform)transform;
            _canvasGroup = GetComponent<CanvasGroup>();
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;

            GameEventDispatcher.OnGameStart += OnGameStart;
            GameEventDispatcher.OnDungeonNextLevelStart += OnDungeonNextLevelStart;
            GameEventDispatcher.OnGameEnd += OnGameEnd;
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnGameStart -= OnGameStart;
            GameEventDispatcher.OnDungeonNextLevelStart -= OnDungeonNextLevelStart;
            GameEventDispatcher.OnGameEnd -= OnGameEnd;
        }

        private void OnGameStart(GameStartEvent eventData)
        {
            Hide();
        }

        private void OnDungeonNextLevelStart(DungeonNextLevelStartEvent eventData)
        {
            Hide();
        }

        private void OnGameEnd(GameEndEvent eventData)
        {
            Hide();
        }

        /// <summary>
        /// Resetting both timers makes every Show restart the fade-in and the full hold, even if
        /// the arrow is already visible. The canvas is fetched because Animate needs it to choose
        /// the UI camera.
        /// </summary>
        private void Present(Transform target)
        {
            _target = target;
            _elapsed = 0f;
            _holdElapsed = 0f;
            _canvas = GetComponentInParent<Canvas>();
            // Drawn under the row's other content.
            transform.SetAsFirstSibling();
            // Activation comes before Animate, so Awake has already set _rect and _canvasGroup
            // even when the prefab was saved inactive.
            gameObject.SetActive(true);
            // Places the arrow at once, with fade-in at zero, so its first frame already follows
            // the new target.
            Animate(0f);
        }

        /// <summary>
        /// Only deactivates; the instance is kept for the next Show.
        /// </summary>
        private void Hide()
        {
            _target = null;
            gameObject.SetActive(false);
        }

        private void LateUpdate()
        {
            // A destroyed target compares equal to null in Unity, so this also covers targets
            // removed from the scene.
            if (_target == null || !_target.gameObject.activeInHierarchy)
            {
                Hide();
                return;
            }

            // Unscaled time keeps the pulse and both timers running when the time scale is zero or
            // slowed.
            float deltaTime = Time.unscaledDeltaTime;
            _elapsed += deltaTime;

            // The hold only runs once the board has stopped auto-focusing.
            DungeonBoardMovement board = GlobalManager.DungeonBoardMovement;
            // With no board manager, the hold counts down right away.
            if (board == null || !board.IsAutoFocusing)
            {
                _holdElapsed += deltaTime;
            }
            if (_holdElapsed >= _holdSeconds)
            {
                Hide();
                return;
            }

            Animate(deltaTime);
        }

        private void Animate(float deltaTime)
        {
            Camera camera = Camera.main;
            // Each failed projection hides the arrow only through alpha and leaves it active, so
            // it comes back once the camera or the target is usable again.
            if (camera == null || _canvas == null)
            {
                _canvasGroup.alpha = 0f;
                return;
            }

            Vector3 worldPoint = _target.position + Vector3.up * _heightAboveTarget;
            Vector3 screenPoint = camera.WorldToScreenPoint(worldPoint);
            // A depth of zero or less means the point is at or behind the camera, where the screen
            // position means nothing.
            if (screenPoint.z <= 0f)
            {
                _canvasGroup.alpha = 0f;
                return;
            }

            RectTransform parent = (RectTransform)_rect.parent;
            Canvas rootCanvas = _canvas.rootCanvas;
            // Overlay canvases convert with a null camera. Other render modes use the root
            // canvas's camera.
            Camera uiCamera = rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : rootCanvas.worldCamera;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screenPoint, uiCamera, out Vector2 localPoint))
            {
                _canvasGroup.alpha = 0f;
                return;
            }

            // Swings between -1 and 1, 2.5 times a second with the defaults.
            float pulse = Mathf.Sin(_elapsed * _pulseFrequency * 2f * Mathf.PI);
            float fadeIn = _fadeInSeconds > 0f ? Mathf.Clamp01(_elapsed / _fadeInSeconds) : 1f;
            float fadeOut = _fadeOutSeconds > 0f ? Mathf.Clamp01((_holdSeconds - _holdElapsed) / _fadeOutSeconds) : 1f;

            // The bob uses half of _bobDistance each way. With 8, the tip moves from 4 below to 4
            // above its resting point, and that point already includes the -16 tip offset.
            _rect.localPosition = new Vector3(localPoint.x, localPoint.y + _tipScreenOffset + _bobDistance * pulse * 0.5f, 0f);
            // With the defaults, the scale is 0.4 at the start. Once faded in, it swings between
            // 0.85 and 1.15.
            _rect.localScale = Vector3.one * (Mathf.SmoothStep(0.4f, 1f, fadeIn) * (1f + _pulseAmplitude * pulse));
            _canvasGroup.alpha = Mathf.Min(fadeIn, fadeOut);
        }
    }
}
