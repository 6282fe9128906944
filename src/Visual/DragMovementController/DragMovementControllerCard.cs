using UnityEngine;

namespace Visual.DragMovementController
{
    // Le controleur de drag des cartes : la carte s'incline dans le sens
    // ou elle avance, comme si elle etait dans l'air. On ecrit
    // localRotation (jamais la position).
    public class DragMovementControllerCard : DragMovementController
    {
        [SerializeField] private float _maxBending = 18f;               // (degrees) Clamp de l'inclinaison
        [SerializeField] private float _velocityToBendingRatio = 0.06f; // (degrees) d'inclinaison par unite de vitesse du curseur

        [SerializeField] private float _fadeInDuration = 0.08f; // (s) Temps pour atteindre l'inclinaison complete quand on prend la carte

        [SerializeField] private float _rotationSmoothing = 14f; // Vitesse a laquelle la rotation rejoint l'inclinaison voulue

        // Position du dernier frame de drag, pour en deduire la vitesse du
        // curseur en espace monde (frame par frame).
        private Vector3 _lastPosition;

        // 0 = pas d'inclinaison appliquee, 1 = inclinaison complete. Remonte
        // doucement a 1 quand le drag commence (evite le flash d'inclinaison
        // en debut de drag).
        private float _blendWeight;

        // Inclinaison vers laquelle on blend (euler en degres). Recalculee
        // chaque frame d'apres la vitesse du curseur, pour que la carte
        // retombe toute seule quand le curseur s'arrete.
        private Vector3 _targetBendEuler;

        /// <summary>
        /// Seeds the last position so the first delta is zero, not a jump from a stale position.
        /// </summary>
        private void OnEnable()
        {
            // Reset la derniere position pour eviter un premier frame faussé
            _lastPosition = transform.position;
        }

        public override void SetDragMovementActive(bool enable)
        {
            base.SetDragMovementActive(enable);

            if (enable)
            {
                // On reset local quaternion pour normaliser le preview.
                transform.localRotation = Quaternion.identity;

                // Renormalise aussi les variables pour eviter le premier frame qui est faussé
                _lastPosition = transform.position;

                // L'inclinaison cible repart de zero : on ne veut pas d'
                // inclinaison persistante d'un drag precedent.
                _targetBendEuler = Vector3.zero;
                // The blend restarts at 0, so the tilt fades in over _fadeInDuration.
                _blendWeight = 0f;
            }
            else
            {
                _targetBendEuler = Vector3.zero;
                // Stopping does not reset the rotation; the card keeps its last tilt until
                // something else writes it.
                _blendWeight = 0f;
            }
        }

        private void Update()
        {
            if (!_isDragMovementActive)
                return;

            float dt = Time.deltaTime;
            // A zero delta time would divide by zero in the velocity.
            if (dt <= 0f)
                return; // pause : pas de mouvement a calculer

            // Order matters: the target comes from this frame's velocity, then the blend, then the
            // rotation.
            UpdateTargetBend(dt);
            UpdateBlend(dt);
            ApplyRotation(dt);
        }

        private void UpdateTargetBend(float dt)
        {
            // Velocite monde de la carte entre deux frames.
            Vector3 velocity = (transform.position - _lastPosition) / dt;
            _lastPosition = transform.position;

            // On incline dans le sens de la velocite : +Z -> pitch +,
            // +X -> roll -.
            float pitch = Mathf.Clamp(
                velocity.z * _velocityToBendingRatio,
                -_maxBending,
                _maxBending);
            float roll = Mathf.Clamp(
                -velocity.x * _velocityToBendingRatio,
                -_maxBending,
                _maxBending);
            _targetBendEuler = new Vector3(pitch, 0f, roll);
        }

        private void UpdateBlend(float dt)
        {
            // The blend only rises; nothing here lowers it during a drag.
            float targetBlend = 1f;

            // Fade in : remonte lineairement vers 1.
            if (_fadeInDuration <= 0f)
                _blendWeight = targetBlend;
            else
                _blendWeight = Mathf.MoveTowards(_blendWeight, targetBlend, dt / _fadeInDuration);
        }

        private void ApplyRotation(float dt)
        {
            // Inclinaison effective : l'inclinaison cible modulee par le fade-in.
            Quaternion desiredLocalRotation = Quaternion.Euler(_targetBendEuler * _blendWeight);

            if (_rotationSmoothing <= 0f)
            {
                transform.localRotation = desiredLocalRotation;
            }
            else
            {
                transform.localRotation = Quaternion.Slerp(
                    transform.localRotation,
                    desiredLocalRotation,
                    dt * _rotationSmoothing);
            }
        }
    }
}
