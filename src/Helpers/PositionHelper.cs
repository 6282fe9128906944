/*
 * Passes position and rotation requests for a GameObject to its Visual.PositionSmoother component,
 * which moves the object toward targets over time. Every method first looks the component up
 * through TryGetSmoother. When the component is absent, a warning is logged on that call. The
 * instant setters and the getters then fall back to the object's local transform, while the
 * smooth, callback and disable calls do nothing. The getters report the smoother's target rather
 * than where the object sits mid-travel.
 */
using System;
using UnityEngine;

namespace Helpers
{
    /// <summary>
    /// Moves and rotates a gameobject through its `Visual.PositionSmoother` component,
    /// which does the per frame travel. Without the component a warning is logged and
    /// the instant setters fall back to the transform.
    /// </summary>
    public static class PositionHelper
    {
        /// <summary>
        /// The component is looked up on every call rather than cached, so a smoother added or
        /// removed later is seen at once.
        /// </summary>
        private static bool TryGetSmoother(GameObject gameObject, out Visual.PositionSmoother smoother)
        {
            if (gameObject.TryGetComponent(out smoother))
            {
                return true;
            }

            // This is logged on every failed lookup, so calling these helpers each frame on an
            // object without the component repeats the warning each frame.
            Debug.LogWarning("PositionHelper : Missing component PositionSmoother");
            return false;
        }

        /// <summary>
        /// Without a smoother, the callback is dropped and never runs.
        /// </summary>
        public static void SetCallbackOnMovementComplete(this GameObject gameObject, Action callback)
        {
            if (TryGetSmoother(gameObject, out Visual.PositionSmoother smoother))
            {
                smoother.SetCallbackOnMovementComplete(callback);
            }
        }

        public static void SetPosition(GameObject gameObject, Vector3 localPosition)
        {
            if (TryGetSmoother(gameObject, out Visual.PositionSmoother smoother))
            {
                smoother.SetIstantPosition(localPosition);
            }
            else
            {
                // This fallback writes the local transform directly, so the move is immediate and
                // has no animation.
                gameObject.transform.localPosition = localPosition;
            }
        }

        public static void SetRotation(GameObject gameObject, Quaternion localRotation)
        {
            if (TryGetSmoother(gameObject, out Visual.PositionSmoother smoother))
            {
                smoother.SetIstantRotation(localRotation);
            }
            else
            {
                gameObject.transform.localRotation = localRotation;
            }
        }

        public static void DisableSmoothPosition(GameObject gameObject)
        {
            if (TryGetSmoother(gameObject, out Visual.PositionSmoother smoother))
            {
                smoother.DisableSmoothing();
            }
        }

        public static void SmoothPosition(
            this GameObject gameObject,
            Vector3 localPosition,
            float transitionTime = 0)
        {
            // Without a smoother this call does nothing: unlike SetPosition, it has no transform
            // fallback, so the object stays where it is.
            if (TryGetSmoother(gameObject, out Visual.PositionSmoother smoother))
            {
                smoother.SetTargetLocalPosition(localPosition, transitionTime);
            }
        }

        /// <summary>Move the gameObject's target by the given local translation.</summary>
        public static void SmoothShiftPosition(
            GameObject gameObject,
            Vector3 localTranslation,
            float transitionTime = 0)
        {
            // The shift is applied by the smoother, so it may build on the pending target rather
            // than on the transform's current position.
            if (TryGetSmoother(gameObject, out Visual.PositionSmoother smoother))
            {
                smoother.ShiftLocalPosition(localTranslation, transitionTime);
            }
        }

        public static void SmoothPositionFromOffset(
            this GameObject gameObject,
            Vector3 offsetTranslation,
            float transitionTime = 0)
        {
            if (TryGetSmoother(gameObject, out Visual.PositionSmoother smoother))
            {
                smoother.SmoothPositionFromOffset(offsetTranslation, transitionTime);
            }
        }

        public static void SmoothRotation(
            this GameObject gameObject,
            Quaternion localRotation,
            float transitionTime = 0)
        {
            if (TryGetSmoother(gameObject, out Visual.PositionSmoother smoother))
            {
                smoother.SetTargetLocalRotation(localRotation, transitionTime);
            }
        }

        /// <summary>
        /// Return the gameObject's target (not yet reached) position so positions can be planned
        /// without waiting for the travel animation.
        /// </summary>
        public static Vector3 GetActualLocalPosition(GameObject gameObject)
        {
            // This returns the smoother's target, so right after SmoothPosition(p) it already
            // reads p while the object is still on its way.
            if (TryGetSmoother(gameObject, out Visual.PositionSmoother smoother))
            {
                return smoother.TargetPosition;
            }

            return gameObject.transform.localPosition;
        }

        public static Quaternion GetActualLocalRotation(GameObject gameObject)
        {
            if (TryGetSmoother(gameObject, out Visual.PositionSmoother smoother))
            {
                return smoother.TargetRotation;
            }

            return gameObject.transform.localRotation;
        }
    }
}
