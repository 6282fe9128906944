/*
 * Cancels a drag in progress by moving the dragged object back to where it should rest and, unless
 * silenced, playing an abort sound and showing a rejection message. The dragged object comes from
 * the drag controller cached at Start. The rest pose is the card's ready pose when one exists,
 * otherwise the drag's start pose converted into the parent's local space. Rejection text comes
 * from the reason captured in the game context, looked up in the feedback table; an uncaptured
 * card drag is only logged.
 */
using Enums;
using Events;
using Helpers;
using Interaction;
using Interaction.Feedback;
using Sound;
using UnityEngine;
using Visual;

namespace Managers
{
    public class AbortActionManager : MonoBehaviour
    {
        private DragController _dragController;

        private void Start()
        {
            // Cached at Start, so AbortEntityDragging must not run before this component has
            // started.
            _dragController = GlobalManager.DragController;
        }

        public void AbortEntityDragging(bool silent = false)
        {
            GameObject draggingObject = _dragController.DraggingObject;
            if (draggingObject == null)
            {
                return;
            }

            if (!silent && draggingObject.TryGetComponent(out SoundEvents soundEvents))
            {
                soundEvents.PlayOnAbortDraggingSound();
            }

            if (!silent)
            {
                TrySpawnRejectionFeedback(draggingObject);
            }

            // Interaction stays off while the object travels back. The smoother's completion
            // callback turns it on again, and that callback is registered before the move starts
            // so the completion is caught.
            draggingObject.DisableInteraction();

            RestorePose restorePose = GetRestorePose(draggingObject);

            if (draggingObject.TryGetComponent(out PositionSmoother positionSmoother))
            {
                positionSmoother.SetCallbackOnMovementComplete(() =>
                {
                    draggingObject.EnableInteraction();
                });
            }

            draggingObject.SmoothPosition(restorePose.LocalPosition, 0.03f);
            draggingObject.SmoothRotation(restorePose.LocalRotation, 0.03f);

            // Cleared last. draggingObject holds its own copy of the reference, so the completion
            // callback still reaches the object after the controller has forgotten it.
            _dragController.ResetDraggingObject();
        }

        /// <summary>
        /// Spawns the designed reason for an aborted play, but only when a card play rejection was
        /// actually captured for the dragged object. Without a capture nothing is shown.
        /// </summary>
        private void TrySpawnRejectionFeedback(GameObject draggingObject)
        {
            if (!GlobalManager.GameContext.TryGetCardPlayRejection(draggingObject,
                out EntityTypeEnum entityType, out CardPlayRejectionReasonEnum reasonEnum))
            {
                // The log helper stays silent for drags that are not spell cards.
                LogMissingRejectionCapture(draggingObject);
                return;
            }

            CardPlayRejectionFeedbackTable feedbackTable = GlobalManager.CardPlayRejectionFeedbackTable;
            if (feedbackTable == null)
            {
                Debug.LogWarning($"{nameof(AbortActionManager)} : card play rejection captured but no " +
                    $"{nameof(CardPlayRejectionFeedbackTable)} is assigned on GlobalManager.");
                return;
            }

            // A reason with no message for this entity type is not treated as an error; nothing is
            // shown.
            if (!feedbackTable.TryGetMessage(reasonEnum, entityType, out string feedbackMessage))
            {
                return;
            }

            draggingObject.transform.SpawnDamageNumber(feedbackMessage, DamageNumberSpawnerId.CARD_REJECTION_3D);
        }

        /// <summary>
        /// Logs an aborted card drag for which no rejection reason was captured.
        /// Logged instead of warned because the common cause is an ordinary undo.
        /// </summary>
        private static void LogMissingRejectionCapture(GameObject draggingObject)
        {
            // The drag type is read from the game context, not from the object. Only the three
            // spell card types produce a log line.
            EntityTypeEnum draggingType = GlobalManager.GameContext.DraggingEntityType;
            bool isCardDrag = draggingType == EntityTypeEnum.COMBAT_SPELL_CARD
                || draggingType == EntityTypeEnum.DUNGEON_SPELL_CARD
                || draggingType == EntityTypeEnum.PLAYER_SPELL_CARD;
            if (!isCardDrag)
            {
                return;
            }

            Debug.Log($"{nameof(AbortActionManager)} : no rejection captured for aborted card '" +
                $"{draggingObject.name}' (entity type {draggingType}). No card play action under the pointer reported a " +
                $"reason worth explaining, so no rule was consulted.");
        }

        /// <summary>
        /// Cards go back to their ready pose; anything else returns to where the drag began. The
        /// drag controller's start values are in world space, so they are brought into the parent's
        /// frame. Example: with a parent turned 90° about Y and a start rotation of identity, the
        /// local rotation is -90° about Y.
        /// </summary>
        private RestorePose GetRestorePose(GameObject draggingObject)
        {
            if (TryGetCardReadyPose(draggingObject, out RestorePose cardReadyPose))
            {
                return cardReadyPose;
            }

            Transform parent = draggingObject.transform.parent;
            Vector3 localPosition = parent.InverseTransformPoint(_dragController.InitialPosition);
            Quaternion localRotation = Quaternion.Inverse(parent.rotation) * _dragController.InitialRotation;
            return new RestorePose(localPosition, localRotation);
        }

        /// <summary>
        /// Succeeds only when both the ready position and the ready rotation are available;
        /// otherwise the caller falls back to the drag start pose.
        /// </summary>
        private static bool TryGetCardReadyPose(GameObject draggingObject, out RestorePose readyPose)
        {
            readyPose = default;
            if (!CardHelper.TryGetCardReadyPosition(draggingObject, out Vector3 localPosition))
            {
                return false;
            }
            if (!CardHelper.TryGetCardReadyRotation(draggingObject, out Quaternion localRotation))
            {
                return false;
            }

            readyPose = new RestorePose(localPosition, localRotation);
            return true;
        }

        /// <summary>
        /// Local-space position and rotation pair that is passed to SmoothPosition and
        /// SmoothRotation.
        /// </summary>
        private readonly struct RestorePose
        {
            public readonly Vector3 LocalPosition;
            public readonly Quaternion LocalRotation;

            public RestorePose(Vector3 localPosition, Quaternion localRotation)
            {
                LocalPosition = localPosition;
                LocalRotation = localRotation;
            }
        }
    }
}
