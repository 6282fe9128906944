/*
 * Base for card spells that target a dungeon tile instead of an encounter. Callers check
 * CanBeCasted for the tile and then call Cast, which each subclass implements in full.
 * SetCardController stores the owning card for subclasses. SpawnEventPrefab places an optional
 * effect 0.1 units above the tile, without a parent.
 */
using Cards;
using DungeonTiles;
using UnityEngine;

namespace DungeonSpells
{
    public abstract class DungeonSpell : MonoBehaviour
    {
        [SerializeField]
        protected GameObject _gameEventPrefab;

        protected Card _cardController;

        public abstract bool CanBeCasted(DungeonTileController dungeonTileController);

        public abstract void Cast(DungeonTileController dungeonTileController);

        public void SetCardController(Card cardController)
        {
            _cardController = cardController;
        }

        protected void SpawnEventPrefab(DungeonTileController dungeonTileController)
        {
            if (_gameEventPrefab != null)
            {
                GameObject gameEvent = Instantiate(_gameEventPrefab);
                gameEvent.transform.position = dungeonTileController.transform.position + Vector3.up * 0.1f;
            }
        }
    }
}
