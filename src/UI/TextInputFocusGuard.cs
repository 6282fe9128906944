using Dungeon;
using Helpers;
using Managers;
using UnityEngine;
using UnityEngine.InputSystem;

namespace UI
{
    /// <summary>
    /// Holds the player off the game for as long as any text field has focus.
    ///
    /// While a field is focused, every enabled action of the Player map is disabled and board
    /// movement is stopped; when focus leaves, exactly what this guard disabled is restored.
    /// Nothing is done while the system console is open.
    /// </summary>
    public sealed class TextInputFocusGuard : MonoBehaviour
    {
        const string ObjectName = "TextInputFocusGuard";
        const string PlayerMap = "Player";

        static TextInputFocusGuard _instance;

        DungeonBoardMovement _heldBoardMovement;
        bool _isHeld;
        readonly System.Collections.Generic.HashSet<UnityEngine.InputSystem.InputAction> _disabledActions =
            new System.Collections.Generic.HashSet<UnityEngine.InputSystem.InputAction>();

        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics() { _instance = null; }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Create()
        {
            // Runs after the first scene loads; the null check keeps a second call from creating
            // another guard.
            if (_instance != null) return;
            var go = new GameObject(ObjectName);
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<TextInputFocusGuard>();
        }

        void Awake()
        {
            // A second guard can only come from a scene copy or a duplicate; it removes itself so
            // the held action set stays in one place.
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
        }

        void Update()
        {
            // While the console is open the guard neither takes nor releases, so a hold that
            // started earlier stays in place until the console closes.
            if (SystemConsoleState.IsOpen)
            {
                return;
            }

            bool focused = TextInputFocus.AnyFieldHasFocus();

            if (focused && !_isHeld)
            {
                Take();
            }
            else if (!focused && _isHeld)
            {
                Release();
            }
            else if (_isHeld)
            {
                // Re-assert every frame the field stays focused, in case something re-enabled the map.
                DisablePlayerActions();
            }
        }

        void OnDisable() => Release();

        void OnDestroy()
        {
            Release();
            if (_instance == this) _instance = null;
        }

        /// <summary>
        /// Only actions that were enabled are recorded, so actions that were already off stay off
        /// after Release.
        /// </summary>
        void Take()
        {
            _isHeld = true;
            DisablePlayerActions();

            // Board movement is only recorded when it was found, so Release never re-enables a
            // movement object it did not stop.
            var movement = GlobalManager.Instance != null ? GlobalManager.DungeonBoardMovement : null;
            if (movement != null)
            {
                movement.DisableMovement();
                _heldBoardMovement = movement;
            }
        }

        /// <summary>
        /// Safe to call more than once; OnDisable and OnDestroy both call it, and the second call
        /// returns at the guard.
        /// </summary>
        void Release()
        {
            if (!_isHeld)
            {
                return;
            }

            foreach (var action in _disabledActions)
            {
                // An entry can be null when its asset was unloaded during the hold.
                if (action != null) action.Enable();
            }
            _disabledActions.Clear();

            // Only restore what this hold disabled.
            if (_heldBoardMovement != null)
            {
                _heldBoardMovement.EnableMovement();
            }
            _heldBoardMovement = null;
            _isHeld = false;
        }

        void DisablePlayerActions()
        {
            foreach (var input in UnityEngine.InputSystem.PlayerInput.all)
            {
                var map = input != null && input.actions != null ? input.actions.FindActionMap(PlayerMap) : null;
                if (map == null) continue;

                foreach (var action in map.actions)
                {
                    // Skipping disabled actions keeps the set to what this guard turned off, which
                    // is all Release will re-enable.
                    if (!action.enabled) continue;
                    action.Disable();
                    _disabledActions.Add(action);
                }
            }
        }
    }
}
