/*
 * Presents a quest as a character-led story beat with two actions: an ongoing action used until
 * the completed action's requirements are met, then the completed action that turns the quest in.
 * IsCompletable drives every current-state getter: title, description, button text and secondary
 * choice. The turn-in runs in a fixed order: record the choice, resolve and split rewards, check
 * vault room, run the action, fill the vault, add experience, unlock cards, mark the quest
 * completed, save, report telemetry, then notify. Static helpers scan every loaded StoryQuest,
 * inactive ones included, to match quests or backfill card rewards.
 */
using System;
using System.Collections.Generic;
using Characters;
using Inventory;
using UnityEngine;

namespace Quests
{
    public class StoryQuest : MonoBehaviour
    {
        /// <summary>
        /// The wrapped quest; Id, IsCompleted and the completed description read through it, so it
        /// must be assigned.
        /// </summary>
        [SerializeField] protected Quest _quest;
        [SerializeField] protected CharacterId _characterId;
        [SerializeField] protected CharacterPoseId _poseId;

        [SerializeField] protected bool _invertedCharacterPose = false;

        /// <summary>
        /// Localization key of the title, also used by RequirementQuests to describe this story
        /// quest.
        /// </summary>
        [SerializeField] protected string _titleLabel;
        /// <summary>
        /// Description key shown while the quest is not yet completable and no action overrides it.
        /// </summary>
        [SerializeField] protected string _nonCompletedDescriptionLabel;
        /// <summary>
        /// Runs from the click while the quest is not completable; may be left empty.
        /// </summary>
        [SerializeField] protected Objectives.StoryActions _nonCompletedStoryAction;
        /// <summary>
        /// Turns the quest in; without it the quest is never completable and
        /// ActivateCompletedAction always returns false.
        /// </summary>
        [SerializeField] protected Objectives.StoryActions _completedStoryAction;

        [SerializeField] protected bool _showBothButtons;

        /// <summary>
        /// Each Has flag here is exposed beside its value, and the value is returned whether or not
        /// the flag is set.
        /// </summary>
        [SerializeField] protected bool _useCustomAvatarPosition = false;
        [SerializeField] protected Vector2 _customAvatarPosition;
        [Tooltip("Moves the whole quest box (title, description and both action buttons) to this anchored position, so everything inside keeps its relative layout.")]
        [SerializeField] protected bool _useCustomTextPosition = false;
        [SerializeField] protected Vector2 _customTextPosition;
        [Tooltip("Sets the width of the quest description text. The quest box widens or narrows by the same amount, so its margins, reward row and buttons keep their spacing. Left off, the overlay keeps the width it was authored with.")]
        [SerializeField] protected bool _useCustomTextWidth = false;
        /// <summary>
        /// Min keeps the inspector value at 1 or more.
        /// </summary>
        [SerializeField][Min(1)] protected float _customTextWidth = 800f;
        [Tooltip("Tints the quest box's own image, alpha included, so a quest can darken or colour the panel it is told on. Left off, the box keeps the colour the overlay was authored with.")]
        [SerializeField] protected bool _useCustomBoxColor = false;
        [SerializeField] protected Color _customBoxColor = Color.white;

        [SerializeField] protected bool _hideTitlePrefix = false;

        [Header("Rewards")]
        [Tooltip("What the guild is paid when this quest is turned in. Granted to the guild vault by the turn-in click, all or nothing - a quest that completes on its own through its objectives never passes here and pays nothing.")]
        [SerializeField] protected List<QuestRewardEntry> _rewards = new List<QuestRewardEntry>();
        [Tooltip("Shown when the vault has no room for the rewards, through the same channel a failed story action uses. Left empty, the refusal is still refused and logged.")]
        [SerializeField] protected GameObject _rewardRefusedPopupPrefab;
        [Tooltip("Moves the reward row to this anchored position inside the quest box, the way the avatar and the text box are moved. Left off, the row stays where the overlay authored it.")]
        [SerializeField] protected bool _useCustomRewardPosition = false;
        [SerializeField] protected Vector2 _customRewardPosition;

        [Tooltip("Single cards made owned on the account by the turn-in click. Never refused and never part of the vault check. An account that completed this quest before an entry was listed here receives it at its next load. Shown in the reward row with the entry's icon, or the overlay's default card icon. A Library shelf is opened by naming this quest in the shelf's unlock conditions.")]
        [SerializeField] protected List<QuestCardRewardEntry> _cardRewards = new List<QuestCardRewardEntry>();

        /// <summary>
        /// Raised last in a successful turn-in, after saving and after the action's
        /// OnQuestCompleted.
        /// </summary>
        public Action OnCompleted;

        /// <summary>
        /// Lazily filled by GetCharacter.
        /// </summary>
        private Character _character;

        public bool ShowBothButtons
        {
            get { return _showBothButtons; }
        }

        /// <summary>
        /// Compares by reference against every loaded StoryQuest, inactive ones included, so its
        /// cost grows with their number; null returns false.
        /// </summary>
        public static bool IsStoryQuest(Quest quest)
        {
            if (quest == null)
                return false;

            foreach (StoryQuest existing in GameObject.FindObjectsByType<StoryQuest>(FindObjectsInactive.Include))
            {
                if (existing._quest == quest)
                    return true;
            }

            return false;
        }

        public string Id
        {
            get { return _quest.Id; }
        }

        public string TitleLabel
        {
            get { return _titleLabel; }
        }

        public Quest Quest
        {
            get { return _quest; }
        }

        public CharacterId CharacterId
        {
            get { return _characterId; }
        }

        public CharacterPoseId PoseId
        {
            get { return _poseId; }
        }

        public bool InvertedCharacterPose
        {
            get { return _invertedCharacterPose; }
        }

        public bool HasCustomAvatarPosition
        {
            get { return _useCustomAvatarPosition; }
        }

        public Vector2 CustomAvatarPosition
        {
            get { return _customAvatarPosition; }
        }

        public bool HasCustomTextPosition
        {
            get { return _useCustomTextPosition; }
        }

        public Vector2 CustomTextPosition
        {
            get { return _customTextPosition; }
        }

        public bool HasCustomTextWidth
        {
            get { return _useCustomTextWidth; }
        }

        public float CustomTextWidth
        {
            get { return _customTextWidth; }
        }

        public bool HasCustomBoxColor
        {
            get { return _useCustomBoxColor; }
        }

        public Color CustomBoxColor
        {
            get { return _customBoxColor; }
        }

        public bool HideTitlePrefix
        {
            get { return _hideTitlePrefix; }
        }

        public bool HasCustomRewardPosition
        {
            get { return _useCustomRewardPosition; }
        }

        public Vector2 CustomRewardPosition
        {
            get { return _customRewardPosition; }
        }

        public Character Character
        {
            get { return GetCharacter(); }
        }

        /// <summary>
        /// Counts declared entries, so an entry with amount 0 or an unknown item still makes this
        /// true.
        /// </summary>
        public bool HasRewards
        {
            get { return _rewards != null && _rewards.Count > 0; }
        }

        public bool HasCompletedAction
        {
            get { return _completedStoryAction != null; }
        }

        public bool HasOngoingAction
        {
            get { return _nonCompletedStoryAction != null; }
        }

        // Resolves the declared rewards against the item registry at claim time. Entries whose item cannot be resolved are skipped with a warning.
        public List<(ItemDefinition definition, int amount)> GetResolvedRewards()
        {
            List<(ItemDefinition definition, int amount)> resolved = new List<(ItemDefinition definition, int amount)>();
            // No declared rewards returns an empty list without touching GuildLogic.
            if (_rewards == null || _rewards.Count == 0)
                return resolved;

            Guild.GuildLogic guildLogic = Managers.GlobalManager.GuildLogic;
            // Without GuildLogic the result is empty rather than partial.
            if (guildLogic == null)
            {
                Debug.LogWarning($"STORY_QUEST : {name} cannot resolve its rewards, GuildLogic is not available yet.", this);
                return resolved;
            }

            foreach (QuestRewardEntry entry in _rewards)
            {
                // Zero or negative amounts, such as 0 or -3, are dropped before the registry is
                // asked.
                if (entry.Amount <= 0)
                {
                    Debug.LogWarning($"STORY_QUEST : {name} has a reward entry for {entry.ItemId} with amount {entry.Amount}; skipped.", this);
                    continue;
                }

                ItemDefinition definition = guildLogic.ResolveItemDefinition(entry.ItemId);
                if (definition == null)
                {
                    Debug.LogWarning($"STORY_QUEST : {name} has a reward entry for {entry.ItemId}, which the item registry cannot resolve; skipped.", this);
                    continue;
                }

                // Declared order is kept, and repeated items stay as separate entries.
                resolved.Add((definition, entry.Amount));
            }

            return resolved;
        }

        // Splits the resolved rewards into the item rewards the vault receives and the experience the ledger receives. Experience is an item in the registry and exists as an ItemDefinition, so the two must be told apart here.
        public static void SplitRewards(List<(ItemDefinition definition, int amount)> resolved, out List<(ItemDefinition definition, int amount)> itemRewards, out int xpReward)
        {
            itemRewards = new List<(ItemDefinition definition, int amount)>();
            xpReward = 0;

            foreach ((ItemDefinition definition, int amount) in resolved)
            {
                // Example: [(gold, 50), (xp, 20), (xp, 5)] gives itemRewards [(gold, 50)] and
                // xpReward 25; experience entries are summed, item entries are copied as they are.
                if (definition.IsSpendableXp)
                    xpReward += amount;
                else
                    itemRewards.Add((definition, amount));
            }
        }

        private Character GetCharacter()
        {
            // Only a non-null result is cached, so an unresolved character is looked up again on
            // the next call.
            if (_character != null)
                return _character;

            _character = Managers.GlobalManager.CharacterManager.GetCharacter(_characterId);
            return _character;
        }

        public bool IsCompleted()
        {
            return _quest.IsCompleted();
        }

        /// <summary>
        /// Decides which action, title, description and button text are current; it does not
        /// consult whether the quest is already completed.
        /// </summary>
        public bool IsCompletable()
        {
            return _completedStoryAction != null && _completedStoryAction.ActionRequirementsMeet();
        }

        public float CompletionDelay
        {
            get
            {
                // Returns -1 with no completed action, the same value StoryActions returns by
                // default.
                if (_completedStoryAction == null)
                    return -1f;

                return _completedStoryAction.GetCompletionDelay();
            }
        }

        public Sprite GetCharacterSprite()
        {
            // Needs _characterId to resolve to a character, since the result is used without a
            // null check.
            return GetCharacter().GetAvatar(_poseId);
        }

        public string GetTitle()
        {
            // The authored title only; GetCurrentTitle applies action overrides and falls back
            // here.
            return GetLocalizedString(_titleLabel);
        }

        public string GetCompletedActionButtonText()
        {
            // A missing action gives an empty button text rather than null.
            if (_completedStoryAction == null)
                return string.Empty;

            return _completedStoryAction.GetActionText();
        }

        public string GetOngoingActionButtonText()
        {
            if (_nonCompletedStoryAction == null)
                return string.Empty;

            return _nonCompletedStoryAction.GetActionText();
        }

        public string GetCompletedDescription()
        {
            // The quest's own description label is the completed-state text.
            return GetLocalizedString(_quest.DescriptionLabel);
        }

        public string GetOngoingDescription()
        {
            return GetLocalizedString(_nonCompletedDescriptionLabel);
        }

        public string GetCurrentActionButtonText()
        {
            // With no completed action the quest is never completable, so the ongoing text is
            // returned, empty if that action is missing too.
            if (!IsCompletable())
            {
                return GetOngoingActionButtonText();
            }
            else
            {
                return GetCompletedActionButtonText();
            }
        }

        public string GetCurrentTitle()
        {
            // The active action can override the title, e.g. from "~ Quest given" to "~ Quest completed" once the quest is completable.
            Objectives.StoryActions action = GetActiveAction();
            // An override is used only when the action returns true; its out value is ignored
            // otherwise.
            if (action != null && action.TryGetTitleLabelOverride(out string titleLabelOverride))
            {
                // A null, empty or whitespace-only override gives an empty title without a
                // localization lookup.
                if (!string.IsNullOrWhiteSpace(titleLabelOverride))
                    return GetLocalizedString(titleLabelOverride);

                return string.Empty;
            }

            return GetTitle();
        }

        private Objectives.StoryActions GetActiveAction()
        {
            // Mirrors GetCurrentActionButtonText: the ongoing action until the quest becomes completable.
            if (!IsCompletable())
                return _nonCompletedStoryAction;

            // Can return null before completion when no ongoing action is set; both callers check
            // for it.
            return _completedStoryAction;
        }

        public string GetCurrentDescription()
        {
            // The active action can override its display description label e.g. "Return" instead of the quest's description
            Objectives.StoryActions action = GetActiveAction();
            if (action != null)
            {
                string descriptionLabelOverride = action.GetDescriptionLabelOverride();
                // Only null or empty falls through here; unlike the title, a whitespace-only
                // override is still localized.
                if (!string.IsNullOrEmpty(descriptionLabelOverride))
                    return GetLocalizedString(descriptionLabelOverride);
            }

            // The fallback follows the same split as GetActiveAction: ongoing label first, the
            // quest's description once completable.
            if (!IsCompletable())
            {
                return GetLocalizedString(_nonCompletedDescriptionLabel);
            }

            return GetLocalizedString(_quest.DescriptionLabel);
        }

        protected string GetLocalizedString(string label)
        {
            // Titles and descriptions in this class are all resolved through this lookup.
            return Managers.GlobalManager.LocalizationManager.GetLocalizedString(label);
        }

        public bool ActionRequirementsMeet()
        {
            // No ongoing action means nothing is required; only the ongoing action is checked,
            // never the completed one.
            if (_nonCompletedStoryAction == null)
            {
                return true;
            }

            return _nonCompletedStoryAction.ActionRequirementsMeet();
        }

        public bool ActivateAction()
        {
            // The ongoing path is taken only before completion and when that action exists; in
            // every other case the click is a turn-in attempt.
            if (!IsCompletable() && _nonCompletedStoryAction != null)
            {
                return ActivateOngoingAction();
            }

            return ActivateCompletedAction();
        }

        public bool ActivateOngoingAction()
        {
            if (_nonCompletedStoryAction == null)
            {
                return false;
            }

            // The action's own success result is not returned; true here means only that an
            // ongoing action existed and ran, with any failure popup left to the action.
            _nonCompletedStoryAction.ActivateAction();
            return true;
        }

        // A completed quest is never reset: its rewards are not refundable, and granting them again would mint them again.
        public void ResetProgress()
        {
            if (IsCompleted())
                return;

            // Both actions are reset; the quest's objectives are not touched here.
            if (_nonCompletedStoryAction != null)
                _nonCompletedStoryAction.ResetProgress();

            if (_completedStoryAction != null)
                _completedStoryAction.ResetProgress();
        }

        public bool OffersSecondaryChoice
        {
            // All three must hold: a completed action, a completable quest and the action's own
            // flag.
            get { return _completedStoryAction != null && IsCompletable() && _completedStoryAction.OffersSecondaryChoice; }
        }

        public string GetSecondaryChoiceButtonText()
        {
            // Does not check OffersSecondaryChoice, so callers decide whether to show the second
            // button.
            if (_completedStoryAction == null)
                return string.Empty;

            return _completedStoryAction.GetSecondaryActionText();
        }

        public bool ActivateCompletedAction(bool secondaryChoice = false)
        {
            // Turn-in entry point for the first or second button; without a completed action
            // nothing happens.
            if (_completedStoryAction == null)
                return false;

            // The choice is selected before the action runs, so the action can take it into account.
            _completedStoryAction.SelectChoice(secondaryChoice);

            // Gate the whole click on the vault having room for every reward, before the action runs. A failed action and a full vault then refuse through the same channel, and nothing changes on either refusal.
            List<(ItemDefinition definition, int amount)> resolvedRewards = GetResolvedRewards();

            // Experience is not vault-backed and never refused; it does not take part in the room check below.
            List<(ItemDefinition definition, int amount)> itemRewards;
            int xpReward;
            // Split before the room check so only vault-bound items are measured against free
            // space.
            SplitRewards(resolvedRewards, out itemRewards, out xpReward);

            // No item rewards skips the room check, as for a quest paying only experience or only
            // cards.
            if (itemRewards.Count > 0 && !Managers.GlobalManager.GuildLogic.CanVaultFitAll(itemRewards))
            {
                RefuseForFullVault();
                return false;
            }

            // Captured before the action runs, because the action itself can grant experience.
            int lifetimeXpBefore = Managers.GlobalManager.GuildLogic.LifetimeExperience;

            // A failed action returns false after only the choice has been recorded; its failure
            // popup comes from the action.
            if (!_completedStoryAction.ActivateAction())
                return false;

            // A full vault refuses the whole turn-in rather than paying part of it.
            if (itemRewards.Count > 0 && !Managers.GlobalManager.GuildLogic.TryAddItemsToVault(itemRewards))
            {
                RefuseForFullVault();
                return false;
            }

            // Experience goes to the account first, then the guild level state is refreshed from
            // it.
            if (xpReward > 0)
            {
                Managers.GlobalManager.GameContext.AccountData.AddXp(xpReward);
                Managers.GlobalManager.GuildLogic.UpdateGuildLevelState();
            }

            // Its return value is unused here; whether to save is decided from HasCardRewards
            // below.
            GrantCardRewards();

            // Completion is marked only after every grant succeeded, so a refused turn-in leaves
            // the quest open for another try.
            _quest.SetAsCompleted(true);

            // Persisted right away, so a granted reward is not lost.
            if (resolvedRewards.Count > 0 || HasCardRewards)
                Managers.GlobalManager.GameContext.AccountData.Save();

            // Runs after the experience grant above, so the measured gain includes experience from
            // both the action and the reward.
            RecordRewardForTelemetry(itemRewards, lifetimeXpBefore);

            // The action is told before OnCompleted listeners, which run last.
            _completedStoryAction.OnQuestCompleted();

            OnCompleted?.Invoke();
            return true;
        }

        // Gold is counted from the granted rewards; experience is measured from the ledger against the value the caller captured before the action ran.
        private void RecordRewardForTelemetry(List<(ItemDefinition definition, int amount)> rewards, int lifetimeXpBefore)
        {
            int gold = 0;
            foreach ((ItemDefinition definition, int amount) in rewards)
            {
                // Only gold coin entries are counted; other item rewards add nothing to the gold
                // figure.
                if (definition != null && definition.Id == Enums.ItemId.ITEM_GOLD_COIN)
                    gold += amount;
            }

            // Example: 100 before, an action granting 10 and a reward of 25 give 135 after, so xp
            // is 35; a drop is clamped to 0.
            int xp = Mathf.Max(0, Managers.GlobalManager.GuildLogic.LifetimeExperience - lifetimeXpBefore);
            // Skipped only when no item reward was granted and no experience was gained; non-gold
            // items alone still record gold 0.
            if (rewards.Count == 0 && xp == 0)
                return;

            Telemetry.TelemetryManager.RecordQuestReward(Id, gold, xp);
        }

        // Card rewards are not vault-filled, so they are never refused and take no part in the room check.
        public bool HasCardRewards
        {
            // Counts declared entries, including ones that name no card.
            get { return _cardRewards != null && _cardRewards.Count > 0; }
        }

        public List<QuestCardRewardEntry> GetValidCardRewards()
        {
            List<QuestCardRewardEntry> valid = new List<QuestCardRewardEntry>();
            if (_cardRewards == null)
                return valid;

            foreach (QuestCardRewardEntry entry in _cardRewards)
            {
                // Invalid entries are dropped and warned about on every call.
                if (entry.IsValid)
                    valid.Add(entry);
                else
                    Debug.LogWarning($"STORY_QUEST : {name} has a card reward that names no card; skipped.", this);
            }

            return valid;
        }

        // Unlocks every named card. Returns whether anything changed, so the caller can save once rather than per card.
        private bool GrantCardRewards()
        {
            // With no entries listed there is nothing to unlock.
            if (!HasCardRewards)
                return false;

            bool changed = false;
            foreach (QuestCardRewardEntry entry in GetValidCardRewards())
            {
                // The non-short-circuit |= keeps every card unlocking even after one has reported
                // a change; with || the later unlocks would be skipped.
                changed |= Cards.Progression.CardCollection.UnlockCard(entry.CardId);
            }

            return changed;
        }

        // Pays out the card rewards of quests that were completed before the cards were listed, for accounts that missed them at turn-in.
        public static bool BackfillCardRewards()
        {
            bool changed = false;

            foreach (StoryQuest quest in GameObject.FindObjectsByType<StoryQuest>(FindObjectsInactive.Include))
            {
                // Quests with no wrapped quest or no card entries are skipped before the account
                // is queried.
                if (quest._quest == null || !quest.HasCardRewards)
                    continue;

                // Completion is read from the account record rather than from the quest's current
                // state.
                if (!Helpers.AccountDataHelper.IsQuestCompleted(quest._quest))
                    continue;

                // changed is set only where UnlockCard reported a change, so the caller can save
                // once for the whole sweep.
                if (quest.GrantCardRewards())
                {
                    Debug.Log($"STORY_QUEST : card rewards of the completed quest '{quest._quest.Id}' backfilled.", quest);
                    changed = true;
                }
            }

            return changed;
        }

        private void RefuseForFullVault()
        {
            // The warning is always logged; the popup also needs the prefab, the QuestManager
            // instance and its overlay controller.
            Debug.LogWarning($"STORY_QUEST : {name} was not completed - the guild vault cannot hold its rewards.", this);

            if (_rewardRefusedPopupPrefab == null)
                return;

            QuestManager manager = QuestManager.Instance;
            if (manager == null || manager.OverlayController == null)
                return;

            manager.OverlayController.InstanceEventPrefab(_rewardRefusedPopupPrefab);
        }

        // Editor-time sanity checks on the authored rewards.
        protected virtual void OnValidate()
        {
            // These checks only log warnings and change nothing authored; each invalid card entry
            // warns once per validation.
            if (_cardRewards != null)
            {
                foreach (QuestCardRewardEntry entry in _cardRewards)
                {
                    if (!entry.IsValid)
                        Debug.LogWarning($"STORY_QUEST : {name} has a card reward that names no card.", this);
                }
            }

            // An account-wide quest may complete with no campaign open, so it must not reward anything.
            if (_quest != null && _quest.AccountWide && ((_rewards != null && _rewards.Count > 0) || (_cardRewards != null && _cardRewards.Count > 0)))
                Debug.LogWarning($"STORY_QUEST : {name} rewards something, but its quest '{_quest.Id}' is account-wide. An account-wide quest may complete with no campaign open and must grant nothing.", this);

            // The objectives check below needs item rewards and a wrapped quest.
            if (_rewards == null || _rewards.Count == 0 || _quest == null)
                return;

            List<Objectives.QuestObjective> objectives = _quest.QuestObjectives;
            if (objectives == null || objectives.Count == 0)
                return;

            // Any objective at all triggers this warning; whether an objective can actually
            // complete the quest is not checked.
            Debug.LogWarning($"STORY_QUEST : {name} authors item rewards, but its quest '{_quest.Id}' has objectives that complete it on their own. Item rewards are granted by the turn-in click only, so such a completion pays no items.", this);
        }
    }
}
