/*
 * Keeps its object hidden outside a running game: hidden in Awake, shown when a game starts and
 * hidden again when it ends.
 */
using Events;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// To be used when only enabane object are allowed on game start
    /// </summary>
    public class EnabledOnGameStart : MonoBehaviour
    {
        void Awake()
        {
            // Subscribed in Awake, before the object deactivates itself, and released only in
            // OnDestroy, so both events still reach it while it is inactive.
            GameEventDispatcher.OnGameStart += OnGameStart;
            GameEventDispatcher.OnGameEnd += OnGameEnd;

            gameObject.SetActive(false);
        }


        void OnDestroy()
        {
            GameEventDispatcher.OnGameStart -= OnGameStart;
            GameEventDispatcher.OnGameEnd -= OnGameEnd;
        }


        void OnGameStart(GameStartEvent eventData)
        {
            gameObject.SetActive(true);
        }


        void OnGameEnd(GameEndEvent eventData)
        {
            gameObject.SetActive(false);
        }
    }
}
