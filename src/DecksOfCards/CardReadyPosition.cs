/*
 * Stores a card's resting position and rotation as callers set them. Until first set, the position
 * is zero and the rotation is identity.
 */
using UnityEngine;

namespace DecksOfCards
{
    public class CardReadyPosition : MonoBehaviour
    {
        private Vector3 _readyPosition;
        private Quaternion _readyRotation = Quaternion.identity;

        public Vector3 ReadyPosition => _readyPosition;
        public Quaternion ReadyRotation => _readyRotation;

        public void SetReadyPosition(Vector3 position)
        {
            _readyPosition = position;
        }

        public void SetReadyRotation(Quaternion rotation)
        {
            _readyRotation = rotation;
        }
    }
}
