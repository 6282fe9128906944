using Game.Save;
using Game.States;
using Managers;
using Player;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// Class GameStarter
    /// </summary>
    public class GameStarter : MonoBehaviour
    {
        #region Fields
        [SerializeField] private GameStateRestoreRun _gameStateRestoreRun;
        [SerializeField] private GameSetupData _gameSetupData;

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the game setup data.
        /// </summary>
        /// <param name="gameSetupData">The game setup data to be assigned.</param>
        public void SetGameSetupData(GameSetupData gameSetupData)
        {
            _gameSetupData = gameSetupData;
        }

        /// <summary>
        /// True when the current dungeon still has a valid saved run.
        /// </summary>
        public bool HasResumableRun()
        {
            // Without setup data or a snapshot service there is nothing to resume, rather than an
            // error.
            if (_gameSetupData == null || GlobalManager.RunSnapshotService == null) return false;

            return GlobalManager.RunSnapshotService.HasResumableRun(_gameSetupData.DungeonSetupTag, _gameSetupData);
        }

        /// <summary>
        /// Starts a new game.
        /// </summary>
        public void StartNewGame()
        {
            if (_gameSetupData == null)
            {
                Debug.LogError("GameSetupData is not set. Cannot start new game.");
                return;
            }

            if (GlobalManager.RunSnapshotService != null)
            {
                // A new run discards any saved run for this dungeon, so it can no longer be
                // continued.
                GlobalManager.RunSnapshotService.Delete(_gameSetupData.DungeonSetupTag);
            }

            PlayerGearInventoryController gearRoom = GlobalManager.GameContext.PlayerInstance.GearInventoryController;

            if (gearRoom != null)
            {
                gearRoom.BeginNewRun(_gameSetupData.DungeonSetupTag);
            }

            var heroId = GlobalManager.GameContext.SelectedHeroId;
            var accountData = GlobalManager.GameContext.AccountData;

            // The deck is sanitized before the player is built so the run starts from a deck that
            // fits the hero's current limits.
            accountData.AddHeroPlayed(heroId);
            // Bring the hero's saved deck in line with what it may hold now; save only when something changed.
            if (Cards.Progression.PlayerDeckSanitizer.Sanitize(accountData.GetPlayerDeck("default", heroId)))
            {
                accountData.Save();
            }

            // The player is built before the available cards, card levels and backpack are
            // applied, so those land on the built player.
            PlayerBuilder.Build(GlobalManager.GameContext.PlayerInstance, heroId);
            GlobalManager.GameContext.PlayerInstance.SetAvailableCardIds(Cards.Progression.CardCollection.GetAvailableCards(heroId));
            // Per-card level snapshot taken from the account at run start.
            GlobalManager.GameContext.PlayerInstance.RecordCardLevelsFromAccount();

            // The Prestige level the run uses, set before anything reads it.
            GlobalManager.GameContext.SetRunPrestigeLevel(accountData.GuildLevel);

            // Hand a loaded mission backpack over to the run.
            if (GlobalManager.GuildLogic != null && GlobalManager.GuildLogic.MissionBackpack != null)
            {
                GlobalManager.GuildLogic.MissionBackpack.LoadIntoRun(GlobalManager.GameContext.PlayerInstance);
            }

            // Setup data is handed over before StartGame, which reads it.
            GlobalManager.GameManager.SetGameSetupData(_gameSetupData);
            GlobalManager.GameManager.StartGame();
        }

        /// <summary>
        /// Continues a run that was saved mid-adventure.
        /// </summary>
        public void ContinueRun()
        {
            if (_gameSetupData == null)
            {
                Debug.LogError("GameSetupData is not set. Cannot continue run.");
                return;
            }

            // Unlike HasResumableRun, this assumes RunSnapshotService is present.
            if (!GlobalManager.RunSnapshotService.TryLoadValid(_gameSetupData.DungeonSetupTag, _gameSetupData, out RunSnapshot snapshot))
            {
                Debug.LogWarning($"GAME STARTER : No resumable run for {_gameSetupData.DungeonSetupTag}" );
                return;
            }

            ContinueRunFrom(snapshot);
        }

        /// <summary>
        /// Starts a resumed run from a snapshot already loaded by the menu.
        /// </summary>
        public void ContinueRunFrom(RunSnapshot snapshot)
        {
            if (snapshot == null || _gameSetupData == null)
            {
                Debug.LogError("GAME STARTER : Cannot continue - no snapshot or no GameSetupData.");
                return;
            }

            PlayerGearInventoryController gearRoom = GlobalManager.GameContext.PlayerInstance.GearInventoryController;

            if (gearRoom != null)
            {
                gearRoom.ResumeRun(_gameSetupData.DungeonSetupTag);
            }

            PlayerBuilder.Build(GlobalManager.GameContext.PlayerInstance, snapshot.Player.HeroId);

            // A resumed run keeps the Prestige level it started at; a snapshot that does not record it
            // falls back to the guild's current level.
            var runPrestigeLevel = snapshot.Context.PrestigeLevelAtStart;

            // Zero or less is read as not recorded.
            if (runPrestigeLevel <= 0)
            {
                runPrestigeLevel = GlobalManager.GameContext.AccountData.GuildLevel;
                Debug.Log($"GAME STARTER : the snapshot does not record the Prestige level at run start - using the guild's current level {runPrestigeLevel}.");
            }

            GlobalManager.GameContext.SetRunPrestigeLevel(runPrestigeLevel);

            GlobalManager.GameManager.SetGameSetupData(_gameSetupData);
            // The snapshot must be pending before the restore state is started, since that state
            // consumes it.
            _gameStateRestoreRun.SetPendingSnapshot(snapshot);
            GlobalManager.GameManager.StartRestoredGame(_gameStateRestoreRun);
        }
        #endregion
    }
}
