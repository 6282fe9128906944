using Events;
using Managers;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// To be used when only enabane object are allowed on certain game mode.
    /// Enable object when game starts.
    /// </summary>
    public class EnabledOnGameMode : MonoBehaviour
    {
        [SerializeField]
        private Enums.GameModeMask _gameMode;
        [SerializeField]
        private GameObject _objectToEnable;


        void Awake()
        {
            // Subscribed in Awake and removed only in OnDestroy, so a game start can enable the object even
            // while this one is disabled.
            GameEventDispatcher.OnGameStart += OnGameStart;
        }

        void OnDestroy()
        {
            GameEventDispatcher.OnGameStart -= OnGameStart;
        }


        void OnGameStart(GameStartEvent eventData)
        {
            VerifyGameMode(GlobalManager.GameContext.GameMode);
        }

        void OnEnable()
        {
            VerifyGameMode(GlobalManager.GameContext.GameMode);
        }

        void VerifyGameMode(Enums.GameModeEnum gameMode)
        {
            // A mask test: the object shows when the mode's bits overlap the mask. A mask of 0
            // always hides it.
            _objectToEnable.SetActive(((int)_gameMode & (int)gameMode) != 0);
        }
    }
}
