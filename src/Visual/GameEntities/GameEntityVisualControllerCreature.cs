/*
 * Creature visual. Setup keeps the entity only when it is a GameEntityCreature, Start writes its
 * hit points into the label, and PlayAnimation forwards a state name to the Animator.
 */
using GameEntities;
using TMPro;
using UnityEngine;

namespace Visual.GameEntities
{
    public class GameEntityVisualControllerCreature : GameEntityVisualController
    {
        [SerializeField] protected TMP_Text _creatureLabel;
        [SerializeField] protected Animator _animator;

        protected GameEntityCreature _gameEntityCreture;

        public override void Setup(GameEntity gameEntity)
        {
            // A non-creature entity logs an error and leaves any creature stored earlier in place.
            GameEntityCreature gameEntityCreature = gameEntity as GameEntityCreature;
            if (gameEntityCreature == null)
            {
                Debug.LogError("GameEntityVisualControllerCreature: GameEntity passed is not a Creature - " + gameEntity.name);
                return;
            }
            _gameEntityCreture = gameEntityCreature;
        }

        private void Start()
        {
            // Display the creature's hit points when the visual is ready.
            if (_gameEntityCreture != null && _creatureLabel != null)
            {
                // This is written once, in Start, so Setup has to run before Start for the label
                // to show, and later HP changes do not update it.
                _creatureLabel.text = "Enemy " + _gameEntityCreture.UnitHP;
            }
        }

        public void PlayAnimation(string animationName)
        {
            if (_animator != null)
            {
                _animator.Play(animationName);
            }
            else
            {
                Debug.LogWarning("Animator component not found on GameObject: " + gameObject.name);
            }
        }
    }
}
