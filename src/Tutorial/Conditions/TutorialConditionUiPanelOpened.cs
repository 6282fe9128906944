/*
 * Counts UI panel openings from GameEventDispatcher. The event's Category is tested bitwise
 * against _category, except when _category is NONE, which accepts every panel. The default waits
 * for the backpack.
 */
using System;
using Enums;
using Events;

namespace Tutorial.Conditions
{
    /// <summary>
    /// Satisfied when a UI panel opens. <see cref="_category"/> picks which panel is being waited for;
    /// NONE matches any panel opening.
    /// </summary>
    [Serializable]
    public class TutorialConditionUiPanelOpened : TutorialCondition
    {
        [UnityEngine.Tooltip("Which panel to wait for. NONE matches any panel opening.")]
        [UnityEngine.SerializeField] private InteractionCategoryEnum _category =
            InteractionCategoryEnum.BACKPACK;

        protected override void OnSubscribe()
        {
            GameEventDispatcher.OnUiPanelOpened += OnUiPanelOpened;
        }

        protected override void OnUnsubscribe()
        {
            GameEventDispatcher.OnUiPanelOpened -= OnUiPanelOpened;
        }

        private void OnUiPanelOpened(UiPanelOpenedEvent eventData)
        {
            // For a non-NONE category, an event counts only if its Category shares a flag with
            // _category; an event with no shared flag is ignored and the match count stays as it
            // was.
            if (_category != InteractionCategoryEnum.NONE && (eventData.Category & _category) == 0)
                return;

            RegisterMatch();
        }

        public override string Describe() => $"TutorialConditionUiPanelOpened(category={_category}, " +
                                             $"x{_repetitionCount})";
    }
}
