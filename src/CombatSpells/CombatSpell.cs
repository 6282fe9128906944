/*
 * Base for combat-card spell effects that sit on a card object. Callers check CanBeCasted or
 * CanBePlayed, then call Cast. Cast applies the dead-target gate and then hands off to the
 * subclass's CastLogic. Subclasses can show an optional event prefab at the target through
 * SpawnEventPrefab. They can also supply a value for the card text through
 * TryGetDescriptionVariable.
 */
using Cards;
using Encounters;
using UnityEngine;

namespace CombatSpells
{
    public abstract class CombatSpell : MonoBehaviour
    {
        [SerializeField]
        protected GameObject _gameEventPrefab;

        [SerializeField]
        protected bool _actOnlyIfTargetIsDead;

        protected Card _cardController;

        public abstract bool CanBeCasted(EncounterControllerCombat combatController);

        public abstract void CastLogic(Card cardController, EncounterControllerCombat combatController);

        public virtual bool CanBePlayed()
        {
            return true;
        }

        /// <summary>
        /// By default no description value is reported, and descriptionVariable stays at default,
        /// so callers must not read it when false is returned.
        /// </summary>
        public virtual bool TryGetDescriptionVariable(bool useLiveValue, out CardDescriptionVariable descriptionVariable)
        {
            descriptionVariable = default;
            return false;
        }

        public void SetCardController(Card cardController)
        {
            _cardController = cardController;
        }

        public void Cast(Card cardController, EncounterControllerCombat combatController)
        {
            // When _actOnlyIfTargetIsDead is set, a living target makes Cast return without
            // running CastLogic. When the flag is unset, CastLogic always runs.
            if (_actOnlyIfTargetIsDead && combatController.IsAlive)
            {
                return;
            }

            CastLogic(cardController, combatController);
        }

        protected void SpawnEventPrefab(EncounterController encounterController)
        {
            if (_gameEventPrefab != null)
            {
                GameObject gameEvent =
                    Instantiate(_gameEventPrefab, encounterController.ParentDungeonTileRoom.transform);
                // The event object is parented under the room but placed 0.1 units above the
                // encounter entity; for example, an entity at y=0 gets the effect at y=0.1.
                gameEvent.transform.position =
                    encounterController.EncounterGameEntity.transform.position + Vector3.up * 0.1f;
            }
        }
    }
}
