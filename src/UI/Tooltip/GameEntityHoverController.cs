/*
 * Each frame, this works out which board object is under the mouse and drives one shared
 * TooltipTrigger, the entity's highlight controllers and a BuffBubbleBar to match. Update stops
 * early, clearing everything, while dragging, while the combat panel is open, while the pointer is
 * over UI, or when there is no mouse. Otherwise ResolveHoveredEntity picks a bubble or an entity
 * from a single raycast, and SetHovered routes the choice: it updates the bar first, then calls
 * either SetHoveredBubble or ClearHoveredBubble followed by SetHoveredEntity. The _hovered* and
 * _barSource* fields keep last frame's choice so an unchanged hover does no work. Comparing
 * ReferenceEquals with Unity's == is how the code detects that a stored object was destroyed.
 */
using Buffs.BuffBehaviours;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using UI.Positioning;
using Visual.ActionVisualControllers;
using Visual.BuffBubbles;

namespace UI.Tooltip
{
    // Raycasts the pointer ray into the play area every frame, resolves a hit to its GameEntity (or a
    // BuffBubble), and routes it through one TooltipTrigger with the matching data adapter.
    public class GameEntityHoverController : MonoBehaviour
    {
        /// <summary>
        /// Shared by entity and buff hovers; if left unassigned, Awake looks for one on the same
        /// GameObject.
        /// </summary>
        [SerializeField]
        private TooltipTrigger _tooltipTrigger;

        [SerializeField]
        private TooltipDataAdapterGameEntity _tooltipDataAdapter;

        /// <summary>
        /// Its source transform is pointed at the hovered entity or bubble before each BeginHover.
        /// </summary>
        [SerializeField]
        private UIAdaptivePositioning _tooltipPositioning;

        /// <summary>
        /// Optional in the inspector: Awake finds it on this GameObject or adds one, so later calls
        /// need no null check.
        /// </summary>
        [SerializeField]
        private TooltipDataAdapterBuff _buffTooltipDataAdapter;

        /// <summary>
        /// When set, logs each hover change, and for entities also lists every raycast hit.
        /// </summary>
        [SerializeField]
        private bool _debugHover;

        /// <summary>
        /// Cached by TryGetInputModule after the first successful lookup.
        /// </summary>
        private InputSystemUIInputModule _inputModule;

        /// <summary>
        /// Checked with both ReferenceEquals and == so that a destroyed entity is noticed and
        /// dropped.
        /// </summary>
        private GameEntities.GameEntity _hoveredEntity;
        /// <summary>
        /// Captured when the entity is set, so the same controllers can later be un-highlighted.
        /// </summary>
        private GenericHighlightVisualController[] _hoveredHighlightControllers;
        private BuffBubble _hoveredBubble;
        /// <summary>
        /// The bar currently marked hovered; it is the only bar switched off when hover moves.
        /// </summary>
        private BuffBubbleBar _hoveredBar;
        /// <summary>
        /// Together with _barSourceBubble, holds the last inputs to UpdateHoveredBar so unchanged
        /// inputs skip the lookups.
        /// </summary>
        private GameEntities.GameEntity _barSourceEntity;
        private BuffBubble _barSourceBubble;

        /// <summary>
        /// Static and shared by all instances and by LogHover. RaycastNonAlloc keeps at most 32
        /// hits and drops the rest. The hits are not sorted, which is why every hit's distance is
        /// compared.
        /// </summary>
        private static readonly RaycastHit[] _hitBuffer = new RaycastHit[32];

        private void Awake()
        {
            if (_tooltipTrigger == null)
            {
                _tooltipTrigger = GetComponent<TooltipTrigger>();
            }

            if (_tooltipDataAdapter == null)
            {
                _tooltipDataAdapter = GetComponent<TooltipDataAdapterGameEntity>();
            }

            if (_tooltipPositioning == null)
            {
                _tooltipPositioning = GetComponent<UIAdaptivePositioning>();
            }

            // The three parts are needed by every hover path, so without them the component turns
            // itself off and stops updating.
            if (_tooltipTrigger == null || _tooltipDataAdapter == null || _tooltipPositioning == null)
            {
                Debug.LogWarning("GAME ENTITY HOVER CONTROLLER : missing trigger, adapter or positioning. Disabling.", this);
                enabled = false;
                return;
            }

            if (_buffTooltipDataAdapter == null)
            {
                _buffTooltipDataAdapter = GetComponent<TooltipDataAdapterBuff>();
            }

            // Second fallback, so the buff adapter is never missing once Awake gets past the check
            // above.
            if (_buffTooltipDataAdapter == null)
            {
                _buffTooltipDataAdapter = gameObject.AddComponent<TooltipDataAdapterBuff>();
            }

            // start on the entity adapter; SetHoveredBubble swaps to the buff adapter while a buff is hovered.
            _tooltipTrigger.SetTooltipDataAdapter(_tooltipDataAdapter);
            _tooltipTrigger.SetTooltipPositioning(_tooltipPositioning);
        }

        private void Update()
        {
            // Without an input module the frame is skipped without clearing, so any current hover
            // stays as it is.
            if (!TryGetInputModule(out var inputModule))
            {
                return;
            }

            Mouse mouse = Mouse.current;
            if (mouse == null)
            {
                // This must come before PointerIsOverUI, which reads Mouse.current.deviceId.
                SetHovered(null, null);
                return;
            }

            // No board hover while something is being dragged.
            if (Managers.GlobalManager.GameContext.IsDraggingOngoing())
            {
                SetHovered(null, null);
                return;
            }

            if (CombatPanelIsOpen())
            {
                // tooltips are suppressed while the combat panel is up
                SetHovered(null, null);
                return;
            }

            // A UI graphic under the pointer hides the board behind it.
            if (PointerIsOverUI(inputModule))
            {
                SetHovered(null, null);
                return;
            }

            Visual.BuffBubbles.BuffBubble bubble;
            var gameEntity = ResolveHoveredEntity(out bubble);
            SetHovered(gameEntity, bubble);
        }

        private void OnDisable()
        {
            // Clears the highlight, the bar and the tooltip so nothing stays hovered after the
            // component stops.
            SetHovered(null, null);
        }

        private static bool CombatPanelIsOpen()
        {
            var combatPanelController = Managers.GlobalManager.CombatPanelController;
            return combatPanelController != null && combatPanelController.IsEnabled();
        }

        private static bool PointerIsOverUI(InputSystemUIInputModule inputModule)
        {
            // Only a result from a GraphicRaycaster counts as UI, so a physics raycaster hitting
            // the board does not block hover.
            RaycastResult result = inputModule.GetLastRaycastResult(Mouse.current.deviceId);
            return result.isValid && result.module is GraphicRaycaster;
        }

        // Raycasts the pointer ray once and picks the winner: the nearest hoverable bubble, otherwise the
        // nearest entity, unless a card is closer than that entity.
        private GameEntities.GameEntity ResolveHoveredEntity(out BuffBubble bubble)
        {
            bubble = null;
            float bubbleDistance = float.MaxValue;

            // Uses an unlimited distance, so anything along the pointer ray counts, however far
            // away.
            int count = Physics.RaycastNonAlloc(GameInput.GetPointerRay(), _hitBuffer, float.PositiveInfinity);
            GameEntities.GameEntity nearestEntity = null;
            float entityDistance = float.MaxValue;
            float cardDistance = float.MaxValue;

            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = _hitBuffer[i];
                if (hit.collider == null)
                {
                    continue;
                }

                // A bubble hit is never treated as an entity or a card. A non-hoverable bubble is
                // skipped entirely and blocks nothing.
                if (hit.collider.TryGetComponent(out BuffBubble hitBubble))
                {
                    if (hitBubble.IsHoverable && hit.distance < bubbleDistance)
                    {
                        bubble = hitBubble;
                        bubbleDistance = hit.distance;
                    }

                    continue;
                }

                // A hit that resolves to no entity can still count as a card below.
                var gameEntity = ResolveGameEntity(hit.collider.gameObject);
                if (gameEntity != null)
                {
                    if (hit.distance < entityDistance)
                    {
                        nearestEntity = gameEntity;
                        entityDistance = hit.distance;
                    }
                }
                else if (hit.distance < cardDistance)
                {
                    // a card with no entity of its own still blocks whatever is behind it
                    if (hit.collider.GetComponentInParent<Cards.CardController>() != null
                        || hit.collider.GetComponent<DecksOfCards.CardHandHoverKey>() != null)
                    {
                        cardDistance = hit.distance;
                    }
                }
            }

            // A hit bubble always means no entity is returned. For example, with the bubble at 5
            // and a card at 3 nothing is hovered, but with a card at 8 the bubble wins.
            if (bubble != null)
            {
                if (cardDistance < bubbleDistance)
                {
                    // a card is in front of the bubble
                    bubble = null;
                }

                return null;
            }

            // The comparison is strict, so a tie goes to the entity. For example, an entity at 4
            // loses to a card at 2 but wins over a card at 6. With no card, cardDistance stays at
            // MaxValue.
            return cardDistance < entityDistance ? null : nearestEntity;
        }

        // Maps a hit collider to its hoverable entity: its parent GameEntity, or else the
        // EncounterGameEntity of the EncounterController it sits under.
        private static GameEntities.GameEntity ResolveGameEntity(GameObject hitObject)
        {
            if (hitObject == null)
            {
                return null;
            }

            // The encounter is looked up even when a GameEntity parent exists, because its
            // Terminated flag is checked below.
            var encounterController = hitObject.GetComponentInParent<Encounters.EncounterController>();
            var gameEntity = hitObject.GetComponentInParent<GameEntities.GameEntity>();
            if (gameEntity == null)
            {
                // Falls back to the encounter's own entity for colliders with no GameEntity above
                // them.
                gameEntity = encounterController != null ? encounterController.EncounterGameEntity : null;
            }

            if (gameEntity == null)
            {
                return null;
            }

            // Nothing inside a terminated encounter is hoverable, whichever way its entity was
            // found.
            if (encounterController != null && encounterController.Terminated)
            {
                return null;
            }

            // Entities in an inactive hierarchy are rejected.
            return gameEntity.gameObject.activeInHierarchy ? gameEntity : null;
        }

        private bool HoveredEntityWentAway()
        {
            // True only when an entity was stored and has since been destroyed: Unity's == then
            // reports null while the C# reference remains.
            return !ReferenceEquals(_hoveredEntity, null) && _hoveredEntity == null;
        }

        // A hovered bubble takes precedence over any entity.
        private void SetHovered(GameEntities.GameEntity gameEntity, BuffBubble bubble)
        {
            // The entity is dropped when a bubble is present, so the bar follows the bubble rather
            // than the entity.
            UpdateHoveredBar(bubble != null ? null : gameEntity, bubble);

            if (bubble != null)
            {
                SetHoveredBubble(bubble);
                return;
            }

            // ReferenceEquals lets a destroyed bubble still be cleared, which swaps the entity
            // adapter back.
            if (!ReferenceEquals(_hoveredBubble, null))
            {
                ClearHoveredBubble();
            }

            SetHoveredEntity(gameEntity);
        }

        // Marks the buff bubble bar of the hovered bubble, or of the hovered entity's encounter, as hovered.
        private void UpdateHoveredBar(GameEntities.GameEntity gameEntity, BuffBubble bubble)
        {
            // If a stored source was destroyed, the early return below is skipped and the bar is
            // worked out again, even when both inputs are null.
            bool sourceWentAway = (!ReferenceEquals(_barSourceEntity, null) && _barSourceEntity == null)
                || (!ReferenceEquals(_barSourceBubble, null) && _barSourceBubble == null);

            // The same entity and bubble as last time leave the bar as it is.
            if (!sourceWentAway && ReferenceEquals(gameEntity, _barSourceEntity) && ReferenceEquals(bubble, _barSourceBubble))
            {
                return;
            }

            _barSourceEntity = gameEntity;
            _barSourceBubble = bubble;

            BuffBubbleBar bar = null;
            if (bubble != null)
            {
                bar = bubble.GetComponentInParent<BuffBubbleBar>();
            }
            else if (gameEntity != null)
            {
                var encounterController = gameEntity.GetComponentInParent<Encounters.EncounterController>();
                if (encounterController != null)
                {
                    // Uses the first BuffBubbleBar found under the entity's encounter.
                    bar = encounterController.GetComponentInChildren<BuffBubbleBar>();
                }
            }

            // The same bar as before avoids toggling it off and back on.
            if (bar == _hoveredBar)
            {
                return;
            }

            // Unity's == skips a bar that has been destroyed.
            if (_hoveredBar != null)
            {
                _hoveredBar.SetHovered(false);
            }

            _hoveredBar = bar;
            if (_hoveredBar != null)
            {
                _hoveredBar.SetHovered(true);
            }
        }

        private void SetHoveredBubble(BuffBubble bubble)
        {
            // Returning early keeps the tooltip from restarting every frame while the same bubble
            // stays hovered.
            if (_hoveredBubble == bubble)
            {
                return;
            }

            // Ends any entity hover, with its highlight, before the trigger is switched to the
            // buff adapter.
            SetHoveredEntity(null);
            _tooltipTrigger.EndHover();

            _hoveredBubble = bubble;
            // The buff and the adapter are set before BeginHover on the last line, so the trigger
            // starts with buff data in place.
            _buffTooltipDataAdapter.SetBuff(bubble.Buff, bubble.IconSprite);
            _tooltipTrigger.SetTooltipDataAdapter(_buffTooltipDataAdapter);
            _tooltipPositioning.SetSourceTransform(bubble.transform);

            if (_debugHover)
            {
                Debug.Log("[GameEntityHover] now hovering buff bubble: " + bubble.name, bubble);
            }

            _tooltipTrigger.BeginHover();
        }

        private void ClearHoveredBubble()
        {
            // Puts the entity adapter back before SetHovered goes on to SetHoveredEntity.
            _tooltipTrigger.EndHover();
            _hoveredBubble = null;
            _buffTooltipDataAdapter.SetBuff(null, null);
            _tooltipTrigger.SetTooltipDataAdapter(_tooltipDataAdapter);
        }

        private void SetHoveredEntity(GameEntities.GameEntity gameEntity)
        {
            bool wasDestroyed = HoveredEntityWentAway();
            // The same live entity does nothing. A destroyed one is always replaced, even by null.
            if (_hoveredEntity == gameEntity && !wasDestroyed)
            {
                return;
            }

            if (!wasDestroyed)
            {
                // a destroyed entity's object is gone; its stale reference is discarded without work
                SetHoverHighlight(false);
            }

            // Runs on every change, including a change to nothing.
            _tooltipTrigger.EndHover();
            _hoveredEntity = gameEntity;
            // Taken again for each new entity. With null there is nothing to highlight.
            _hoveredHighlightControllers = gameEntity != null
                ? gameEntity.GetComponents<GenericHighlightVisualController>()
                : null;

            if (_debugHover)
            {
                LogHover(gameEntity);
            }

            // With null the adapter is cleared and no hover begins; the positioning source keeps
            // its last transform.
            if (gameEntity == null)
            {
                _tooltipDataAdapter.SetGameEntity(null);
                return;
            }

            _tooltipDataAdapter.SetGameEntity(gameEntity);
            _tooltipPositioning.SetSourceTransform(gameEntity.transform);
            SetHoverHighlight(true);
            _tooltipTrigger.BeginHover();
        }

        private void LogHover(GameEntities.GameEntity gameEntity)
        {
            // diagnostics only (enabled via the serialized Debug Hover flag): re-walks the ray hits
            var log = new System.Text.StringBuilder();
            log.Append("[GameEntityHover] now hovering: ");
            log.Append(gameEntity != null ? gameEntity.name : "nothing");

            Ray ray = GameInput.GetPointerRay();
            // Reuses the shared buffer only after ResolveHoveredEntity is done with it, so these
            // hits are those of a second raycast.
            int count = Physics.RaycastNonAlloc(ray, _hitBuffer, float.PositiveInfinity);
            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = _hitBuffer[i];
                if (hit.collider == null)
                {
                    continue;
                }

                var hitEntity = ResolveGameEntity(hit.collider.gameObject);
                log.AppendLine();
                log.Append($"    {hit.distance:F2} {hit.collider.name} -> ");
                log.Append(hitEntity != null ? hitEntity.name : "-");
            }

            Debug.Log(log.ToString(), gameEntity);
        }

        private void SetHoverHighlight(bool highlighted)
        {
            if (_hoveredHighlightControllers == null)
            {
                return;
            }

            foreach (GenericHighlightVisualController controller in _hoveredHighlightControllers)
            {
                // Controllers destroyed one by one are skipped.
                if (controller != null)
                {
                    controller.SetHoverHighlight(highlighted);
                }
            }
        }

        // Resolved lazily from the current EventSystem and cached once found.
        private bool TryGetInputModule(out InputSystemUIInputModule inputModule)
        {
            // The cached module is returned without looking at the EventSystem again.
            if (_inputModule != null)
            {
                inputModule = _inputModule;
                return true;
            }

            // With no EventSystem or no current module, it returns false without disabling, so it
            // tries again next frame.
            var currentModule = EventSystem.current != null ? EventSystem.current.currentInputModule : null;
            if (currentModule == null)
            {
                inputModule = null;
                return false;
            }

            inputModule = currentModule as InputSystemUIInputModule;
            if (inputModule == null)
            {
                Debug.LogWarning("GAME ENTITY HOVER CONTROLLER : the EventSystem's input module is a " + currentModule.GetType().Name + ", not an InputSystemUIInputModule. Board hover disabled.", this);
                // The wrong module type turns the component off instead of failing on every frame.
                enabled = false;
                return false;
            }

            _inputModule = inputModule;
            return true;
        }
    }
}
