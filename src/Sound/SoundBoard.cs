/*
 * Turns GameEventDispatcher events into sounds, with each handler playing one configured cue
 * through SoundPlayer and naming this board as owner. PlayUIButtonOverSound takes a BaseEventData,
 * which is the signature of an EventSystem callback, and nothing here subscribes it.
 */
using Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sound
{
    public class SoundBoard : MonoBehaviour
    {
        [SerializeField]
        private SoundCue _dungeonTileRotationCue;
        [SerializeField]
        private SoundCue _dungeonTilePlacedCue;
        [SerializeField]
        private SoundCue _dungeonTileMovedCue;
        [SerializeField]
        private SoundCue _playerCardHandResetCue;
        [SerializeField]
        private SoundCue _uiButtonOverCue;

        /// <summary>
        /// Subscribed in Start and removed in OnDestroy.
        /// </summary>
        private void Start()
        {
            // Because subscription pairs Start with OnDestroy rather than OnEnable and OnDisable,
            // a disabled board still plays these sounds.
            GameEventDispatcher.OnDungeonTileRotation += PlayDungeonTileRotationSound;
            GameEventDispatcher.OnDungeonTileMoved += PlayDungeonTileMovedSound;
            GameEventDispatcher.OnDungeonTilePlaced += PlayDungeonTilePlacedSound;
            GameEventDispatcher.OnPlayerHandReset += PlayPlayerCardHandResetSound;
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnDungeonTileRotation -= PlayDungeonTileRotationSound;
            GameEventDispatcher.OnDungeonTileMoved -= PlayDungeonTileMovedSound;
            GameEventDispatcher.OnDungeonTilePlaced -= PlayDungeonTilePlacedSound;
            GameEventDispatcher.OnPlayerHandReset -= PlayPlayerCardHandResetSound;
        }

        public void PlayDungeonTileRotationSound(DungeonTileRotationEvent eventData)
        {
            SoundPlayer.Play(_dungeonTileRotationCue, this);
        }

        public void PlayDungeonTileMovedSound(DungeonTileMovedEvent eventData)
        {
            SoundPlayer.Play(_dungeonTileMovedCue, this);
        }

        public void PlayDungeonTilePlacedSound(DungeonTilePlacedEvent eventData)
        {
            // Placements flagged OnBuild make no sound.
            if (eventData.OnBuild) return;

            SoundPlayer.Play(_dungeonTilePlacedCue, this);
        }

        public void PlayPlayerCardHandResetSound(PlayerCardHandReset eventData)
        {
            SoundPlayer.Play(_playerCardHandResetCue, this);
        }

        public void PlayUIButtonOverSound(BaseEventData eventData)
        {
            SoundPlayer.Play(_uiButtonOverCue, this);
        }
    }
}
