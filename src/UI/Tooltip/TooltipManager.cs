/*
 * A scene singleton holding one TooltipController per TooltipType, exposed through static members
 * so triggers can reach them without a reference. It also keeps a static suppression counter. The
 * first SuppressTooltips hides every tooltip and raises OnTooltipsSuppressed, and tooltips stay
 * suppressed until each suppress call has been matched by ReleaseTooltips. All tooltips are hidden
 * on game start and game end events, which are subscribed in Awake and removed in OnDestroy.
 */
using System;
using Events;
using UnityEngine;

namespace UI.Tooltip
{
    public class TooltipManager : MonoBehaviour
    {
        private const float DefaultHoverDelay = 0.5f;

        /// <summary>
        /// With no live instance this falls back to 0.5 seconds, not the serialized default of 0.6.
        /// </summary>
        public static float HoverDelay => _instance != null ? _instance._hoverDelay : DefaultHoverDelay;

        public static event Action OnTooltipsSuppressed;

        [SerializeField] private TooltipController _genericTooltipController;
        [SerializeField] private TooltipController _cardIconTooltipController;
        [SerializeField] private TooltipController _itemIconTooltipController;
        [SerializeField] private TooltipController _gameEntityTooltipController;
        [SerializeField] private float _hoverDelay = 0.6f;

        private static TooltipManager _instance;

        private static int _suppressCount;
        public static bool TooltipsSuppressed => _suppressCount > 0;

        /// <summary>
        /// Runs at subsystem registration, so a count left over from a previous play session
        /// without a domain reload starts again at 0.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            _suppressCount = 0;
        }

        public static void SuppressTooltips()
        {
            // Post-increment means only the step from 0 to 1 hides tooltips and raises the event;
            // nested calls just count. For example, two suppress calls and one release leave the
            // count at 1, so tooltips are still suppressed.
            if (_suppressCount++ != 0)
            {
                return;
            }

            HideAllTooltips();
            OnTooltipsSuppressed?.Invoke();
        }

        public static void ReleaseTooltips()
        {
            // Each release undoes one suppression; tooltips come back only once the count returns
            // to 0.
            _suppressCount--;
        }

        private void Awake()
        {
            // A duplicate is destroyed before it subscribes, so only the kept instance handles
            // game events.
            if (_instance != null && _instance != this)
            {
                Debug.LogWarning("Multiple instances of TooltipManager found. Destroying duplicate.");
                Destroy(gameObject);
                return;
            }

            _instance = this;

            GameEventDispatcher.OnGameStart += OnGameStart;
            GameEventDispatcher.OnGameEnd += OnGameEnd;
        }

        private void OnDestroy()
        {
            // A destroyed duplicate returns here, leaving the live instance's subscriptions and
            // the static reference as they were.
            if (_instance != this)
            {
                return;
            }

            GameEventDispatcher.OnGameStart -= OnGameStart;
            GameEventDispatcher.OnGameEnd -= OnGameEnd;
            _instance = null;
        }

        public static TooltipController GetTooltipController(TooltipType tooltipType)
        {
            if (_instance == null)
            {
                return null;
            }

            // An unlisted type logs an error and returns null, which the trigger treats as nothing
            // to show.
            switch (tooltipType)
            {
                case TooltipType.Generic:
                    return _instance._genericTooltipController;
                case TooltipType.CardIcon:
                    return _instance._cardIconTooltipController;
                case TooltipType.ItemIcon:
                    return _instance._itemIconTooltipController;
                case TooltipType.GameEntity:
                    return _instance._gameEntityTooltipController;
                default:
                    Debug.LogError($"No TooltipController found for type {tooltipType}");
                    return null;
            }
        }

        public static void HideAllTooltips()
        {
            if (_instance == null)
            {
                return;
            }

            _instance.HideAll();
        }

        private void HideAll()
        {
            Hide(_genericTooltipController);
            Hide(_cardIconTooltipController);
            Hide(_itemIconTooltipController);
            Hide(_gameEntityTooltipController);
        }

        private static void Hide(TooltipController tooltipController)
        {
            if (tooltipController != null)
            {
                tooltipController.Hide();
            }
        }

        private void OnGameStart(Events.GameStartEvent eventData)
        {
            HideAll();
        }

        private void OnGameEnd(GameEndEvent eventData)
        {
            HideAll();
        }
    }
}
