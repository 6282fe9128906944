using System.Collections.Generic;
using Cards.Shelves;
using Characters;
using DG.Tweening;
using GameEntities;
using Inventory;
using Managers;
using Quests;
using TMPro;
using UI.Inventory;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Overlay menu showing story quest details with an avatar, title, 
    /// multi-step description and one or more action buttons.
    /// </summary>
    public class QuestOverlayController : MonoBehaviour
    {
        [SerializeField] private Image _characterImage;

        [SerializeField] private TMP_Text _questTitleText;

        [SerializeField] private TMP_Text _questDescriptionText;

        [SerializeField] private TMP_Text _questDescriptionTextSizeFitter;

        [SerializeField] private Button _actionButtonOngoing;

        [SerializeField] private TMP_Text _ongoingActionButtonText;

        [SerializeField] private Button _actionButtonCompleted;

        [SerializeField] private TMP_Text _completedActionButtonText;

        [SerializeField] private float _descriptionTypewriterDuration = 0.3f;

        [Tooltip("Root of the quest box (text box and action buttons). A quest's custom text position " +
                 "moves this, so everything inside keeps its relative layout. Left empty, the closest " +
                 "ancestor shared by the description and the action buttons is used.")]
        [SerializeField] private RectTransform _questBoxRect;

        [Tooltip("The quest box's own background image, tinted by a quest's custom box colour. " +
                 "Left empty, the image on the quest box itself is used.")]
        [SerializeField] private Image _questBoxImage;

        [Header("Rewards")]
        [Tooltip("Where the displayed quest's rewards are put for the slot grid to show. Must live on an " +
                 "always-active object, not on this overlay: the overlay is filled while it is still " +
                 "inactive, and a container that has not run Awake has no slots to write into.")]
        [SerializeField] private ItemContainer _rewardItemContainer;

        [Tooltip("The reward area inside the quest box, hidden for a quest that pays nothing. Toggled " +
                 "from here rather than by a component on the area itself, which could never bring it back.")]
        [SerializeField] private GameObject _rewardAreaObject;

        [Tooltip("Where the quest's card rewards are shown, beside the item slots in the reward row. One view " +
                 "of the slot prefab below per reward, filled from here - a card reward has no ItemDefinition, " +
                 "so it cannot go through the item container.")]
        [SerializeField] private RectTransform _cardRewardSlotArea;

        [SerializeField] private GameObject _cardRewardSlotPrefab;

        [Tooltip("The icon of a card reward that names none of its own.")]
        [SerializeField] private Sprite _defaultCardRewardIcon;

        private StoryQuest _currentStoryQuest;
        
        // Default UI state
        private Vector2? _defaultAvatarPosition = null;
        private Vector2? _defaultBoxPosition = null;
        private Color? _defaultBoxColor = null;
        private Dictionary<RectTransform, float> _defaultWidths = null;
        private float _defaultDescriptionX = 0f;
        private Vector2? _defaultRewardPosition = null;

        private DOTweenAnimation _characterEntranceTween;

        private const string CardRewardDescriptionKey = "ui_card_reward_card_description";
        private const string ShelfRewardDescriptionKey = "ui_card_reward_shelf_description";
        private const string CardCountVariable = "tot_amount";

        /// <summary>
        /// Checks whether the overlay is currently showing a specific quest.
        /// </summary>
        /// <param name="storyQuest">The quest to check against.</param>
        /// <returns>True if showing the given quest, false otherwise.</returns>
        public bool IsShowing(StoryQuest storyQuest)
        {
            // This is reference equality. Before any quest is set, or after none has been set,
            // only a null argument matches.
            return _currentStoryQuest == storyQuest;
        }

        /// <summary>
        /// Sets the quest to display and activates the overlay.
        /// </summary>
        /// <param name="storyQuest">The quest to show.</param>
        public void SetQuestSource(StoryQuest storyQuest)
        {
            // The quest is stored before the Refresh calls, which all read _currentStoryQuest
            // rather than the argument.
            _currentStoryQuest = storyQuest;

            SetCharacterImage(storyQuest);
            // Position and width run before the text is set. Both capture their defaults from the
            // layout as it currently stands.
            SetBoxPosition(storyQuest);
            SetTextWidth(storyQuest);
            SetBoxColor(storyQuest);

            RefreshTitleText();
            RefreshDescriptionText();
            RefreshSecondaryButton();

            // The completed button is shown only when the quest has a completed action. It is
            // clickable only while the quest is completable, and otherwise stays visible but
            // disabled.
            _actionButtonCompleted.gameObject.SetActive(_currentStoryQuest.HasCompletedAction);
            if (_currentStoryQuest.HasCompletedAction)
            {
                RefreshCompletedActionButtonText();

                _actionButtonCompleted.interactable = _currentStoryQuest.IsCompletable();
            }

            // Rewards are filled while the overlay may still be inactive, which is why the tooltip
            // on _rewardItemContainer requires an always-active container.
            RefreshRewards(storyQuest);

            // Activation comes last, after every element has been filled, so the overlay never
            // appears with the previous quest's content.
            gameObject.SetActive(true);
        }

        private void RefreshTitleText()
        {
            var locKey = _currentStoryQuest.GetCurrentTitle();
            if (string.IsNullOrEmpty(locKey))
            {
                // Keep the box the size of one line: an empty string collapses it in the fitted layout.
                _questTitleText.text = "\u00A0";
                return;
            }

            if (_currentStoryQuest.HideTitlePrefix)
            {
                _questTitleText.text = locKey;
                return;
            }

            // The prefix comes from the localization table, while the title is shown as the quest
            // returns it.
            var titlePrefix = GlobalManager.LocalizationManager.GetLocalizedString("quest_title_prefix");
            _questTitleText.text = titlePrefix + " " + locKey;
        }

        private void RefreshDescriptionText()
        {
            var newText = _currentStoryQuest.GetCurrentDescription();
            // The hidden fitter receives the full text at once, so the box takes its final size
            // before the visible copy starts typing and does not grow line by line.
            _questDescriptionTextSizeFitter.text = newText;

            // The visible text is cleared first so the typewriter starts from empty instead of
            // from the previous quest's text.
            _questDescriptionText.text = "";
            _questDescriptionText
                .DOText(newText, _descriptionTypewriterDuration)
                .SetEase(Ease.Linear);
        }

        private void RefreshCompletedActionButtonText()
        {
            _completedActionButtonText.text = _currentStoryQuest.GetCompletedActionButtonText();
        }

        /// <summary>
        /// Shows the extra button when the quest offers one: a secondary choice, or (ShowBothButtons)
        /// the ongoing action once it stops being completable - only there does the player otherwise
        /// have nothing left to do.
        /// </summary>
        private void RefreshSecondaryButton()
        {
            if (_currentStoryQuest.OffersSecondaryChoice)
            {
                _actionButtonOngoing.gameObject.SetActive(true);
                _ongoingActionButtonText.text = _currentStoryQuest.GetSecondaryChoiceButtonText();
                _actionButtonOngoing.interactable = true;
                return;
            }

            // This shows the ongoing action only when the quest wants both buttons and cannot
            // complete yet. Once it becomes completable, the completed button takes over and this
            // one hides.
            if (_currentStoryQuest.ShowBothButtons &&
                _currentStoryQuest.HasOngoingAction &&
                !_currentStoryQuest.IsCompletable())
            {
                _actionButtonOngoing.gameObject.SetActive(true);
                _ongoingActionButtonText.text = _currentStoryQuest.GetOngoingActionButtonText();
                _actionButtonOngoing.interactable = true;
                return;
            }

            _actionButtonOngoing.gameObject.SetActive(false);
        }
        
        private void SetCharacterImage(StoryQuest storyQuest)
        {
            bool isShowingCharacter = storyQuest.CharacterId != CharacterId.NONE;
            _characterImage.gameObject.SetActive(isShowingCharacter);

            if (!isShowingCharacter)
            {
                return;
            }

            _characterImage.sprite = storyQuest.GetCharacterSprite();

            var scale = _characterImage.rectTransform.localScale;
            // The sign is taken from the quest and the magnitude from the current scale. Showing
            // an inverted pose twice does not flip the avatar back, and the designed scale is
            // kept.
            scale.x = Mathf.Abs(scale.x) * (storyQuest.InvertedCharacterPose ? -1f : 1f);
            _characterImage.rectTransform.localScale = scale;

            bool hasAvatarChanged = false;
            if (storyQuest.HasCustomAvatarPosition)
            {
                // The default is captured only when the first override is about to overwrite it,
                // so it holds the prefab position. Later quests without an override restore it.
                // The same pattern applies to the box position, box colour and reward position.
                if (!_defaultAvatarPosition.HasValue)
                {
                    _defaultAvatarPosition = _characterImage.rectTransform.anchoredPosition;
                }

                _characterImage.rectTransform.anchoredPosition = storyQuest.CustomAvatarPosition;
                hasAvatarChanged = true;
            }
            else if (_defaultAvatarPosition.HasValue)
            {
                _characterImage.rectTransform.anchoredPosition = _defaultAvatarPosition.Value;
                hasAvatarChanged = true;
            }

            if (hasAvatarChanged)
            {
                if (_characterEntranceTween == null)
                {
                    // The lookup happens only once a position change occurs. If the avatar has no
                    // DOTweenAnimation, the lookup repeats on later changes and is simply skipped.
                    _characterEntranceTween = _characterImage.GetComponent<DOTweenAnimation>();
                }

                if (_characterEntranceTween != null)
                {
                    // The tween is regenerated so the entrance animation plays from the avatar's
                    // new anchored position instead of the one it was built with.
                    _characterEntranceTween.CreateTween(regenerateIfExists: true, andPlay: true);
                }
            }
        }

        private void SetBoxPosition(StoryQuest storyQuest)
        {
            var questBoxRect = GetQuestBoxRect();
            if (questBoxRect == null)
            {
                return;
            }

            if (storyQuest.HasCustomTextPosition)
            {
                if (!_defaultBoxPosition.HasValue)
                {
                    _defaultBoxPosition = questBoxRect.anchoredPosition;
                }

                questBoxRect.anchoredPosition = storyQuest.CustomTextPosition;
            }
            else if (_defaultBoxPosition.HasValue)
            {
                questBoxRect.anchoredPosition = _defaultBoxPosition.Value;
            }
        }

        /// <summary>
        /// Sizes how wide the description text may be, in pixels. Lengths come from the prefab,
        /// measured on first use, so a quest's custom size is relative to that layout: each measured
        /// width follows the offset, and the description keeps the edge that does not move - the left
        /// edge for a widened or default box, the right edge for a narrowed one, which would otherwise
        /// grow past the dialogue and the box.
        ///
        /// <para>The resize is confined to the description and its ancestors below the quest box, so
        /// the fixed-width action buttons keep their size, position and spacing. Only fixed-width
        /// elements are resized: the stretching ones ignore their size, so shrinking a box that has
        /// stretched since the measurement - when an avatar slid it behind the dialogue - would
        /// strand it exactly there.</para>
        /// </summary>
        private void SetTextWidth(StoryQuest storyQuest)
        {
            var descriptionRect = _questDescriptionText != null ? _questDescriptionText.rectTransform : null;
            var questBoxRect = GetQuestBoxRect();
            if (descriptionRect == null || questBoxRect == null)
            {
                return;
            }

            // First capture: the box layers and the description's own layout width from the
            // prefab, at default size.
            if (_defaultWidths == null)
            {
                // Widths are measured only when the first quest with a custom width arrives. Until
                // then nothing has been resized, so the prefab sizes are still intact and there is
                // nothing to restore.
                if (!storyQuest.HasCustomTextWidth)
                {
                    return;
                }

                _defaultWidths = CaptureWidths(descriptionRect, questBoxRect);
                // The description's x is captured together with the widths, so it is also the
                // prefab value. Line 313 offsets from this value rather than from the current one,
                // which keeps repeated quests from accumulating offsets.
                _defaultDescriptionX = descriptionRect.anchoredPosition.x;
            }

            // Quests without a custom width go back to the prefab sizes, so one quest's width
            // never leaks into the next.
            float delta = storyQuest.HasCustomTextWidth
                ? storyQuest.CustomTextWidth - _defaultWidths[descriptionRect]
                : 0f;

            // Each entry is set from its own captured width plus the delta, never from the current
            // size. Showing the same quest twice therefore gives the same result.
            foreach (var measurement in _defaultWidths)
            {
                measurement.Key.SetSizeWithCurrentAnchors(
                    RectTransform.Axis.Horizontal, measurement.Value + delta);
            }

            // The description keeps the left edge for a wider or the default box, the right edge
            // for a narrower one. Its anchors never change, so this is exact at any resolution.
            var anchoredPosition = descriptionRect.anchoredPosition;
            // Fixed-width anchors make the rect grow around its pivot, so the shift keeps the
            // anchored edge in place. With pivot 0.5 and anchorMin 0, a delta of +100 moves x by
            // +50, so the left edge stays where it was. With pivot 0.5 and anchorMin 1, x moves by
            // -50, so the right edge stays.
            anchoredPosition.x = _defaultDescriptionX + delta * (descriptionRect.pivot.x - descriptionRect.anchorMin.x);
            descriptionRect.anchoredPosition = anchoredPosition;
        }

        /// <summary>
        /// The description and every layer down to the quest box that centres it - the skin and
        /// bubble art transforms - with the width each one has from the prefab, at default size.
        /// Only transforms whose anchors share a horizontal edge are fixed-width; captured anywhere
        /// else, the size would mean something different than at this build resolution and could
        /// resize in a way that drifts from the prefab layout.
        /// </summary>
        private static Dictionary<RectTransform, float> CaptureWidths(
            RectTransform descriptionRect, RectTransform boxRect)
        {
            var widths = new Dictionary<RectTransform, float>();

            void Capture(RectTransform rect)
            {
                // Skipping rects that are already recorded keeps the first measurement when the
                // ancestor walk and the child loop reach the same transform.
                if (rect == null ||
                    widths.ContainsKey(rect) ||
                    !Mathf.Approximately(rect.anchorMin.x, rect.anchorMax.x))
                {
                    return;
                }

                widths[rect] = rect.rect.width;
            }

            // The description is always recorded, even when its anchors stretch, because the delta
            // on line 301 is read from this entry.
            widths[descriptionRect] = descriptionRect.rect.width;

            // The chain bottoms out at the quest box itself: a skin can become the box's parent,
            // and the measurement has to scale with it rather than keep a width the box outgrew.
            for (var ancestor = descriptionRect.parent;
                 ancestor != null && ancestor != boxRect;
                 ancestor = ancestor.parent)
            {
                Capture(ancestor as RectTransform);
            }

            Capture(boxRect);

            // A skin's own art lives on its children, and the description is centred within it.
            foreach (Transform child in boxRect)
            {
                Capture(child as RectTransform);
            }

            return widths;
        }

        private void SetBoxColor(StoryQuest storyQuest)
        {
            var questBoxImage = GetQuestBoxImage();
            if (questBoxImage == null)
            {
                return;
            }

            if (storyQuest.HasCustomBoxColor)
            {
                if (!_defaultBoxColor.HasValue)
                {
                    _defaultBoxColor = questBoxImage.color;
                }

                questBoxImage.color = storyQuest.CustomBoxColor;
            }
            else if (_defaultBoxColor.HasValue)
            {
                questBoxImage.color = _defaultBoxColor.Value;
            }
        }

        private Image GetQuestBoxImage()
        {
            if (_questBoxImage != null)
            {
                return _questBoxImage;
            }

            var questBoxRect = GetQuestBoxRect();
            if (questBoxRect != null)
            {
                // The result is cached in the serialized field. If the box has no Image, the field
                // stays null and the lookup runs again on the next call.
                _questBoxImage = questBoxRect.GetComponent<Image>();
            }

            return _questBoxImage;
        }

        /// <summary>
        /// The closest box element holding both the description and the action buttons, resolved once
        /// and cached - GetCommonAncestor allocates a HashSet, and this is also read by SetBoxColor,
        /// which runs every time a quest overlay opens.
        /// </summary>
        private RectTransform GetQuestBoxRect()
        {
            if (_questBoxRect != null)
            {
                return _questBoxRect;
            }

            var descriptionRect = _questDescriptionText != null ? _questDescriptionText.rectTransform : null;
            var completedButtonRect = _actionButtonCompleted != null
                ? _actionButtonCompleted.transform as RectTransform
                : null;
            // A found ancestor is cached. A null result is not, so the search repeats on every
            // call while no common ancestor exists.
            _questBoxRect = FindCommonAncestor(descriptionRect, completedButtonRect);

            return _questBoxRect;
        }

        /// <summary>
        /// The closest ancestor containing both RectTransforms.
        /// </summary>
        private static RectTransform FindCommonAncestor(RectTransform first, RectTransform second)
        {
            if (first == null)
            {
                // With only one element known, its parent stands in as the box.
                return second != null ? second.parent as RectTransform : null;
            }

            if (second == null)
            {
                return first.parent as RectTransform;
            }

            var ancestorsOfFirst = new HashSet<Transform>();
            for (var ancestor = first.parent; ancestor != null; ancestor = ancestor.parent)
            {
                ancestorsOfFirst.Add(ancestor);
            }

            // The second chain is walked from the bottom up, so the first shared transform found
            // is the closest common ancestor.
            for (var ancestor = second.parent; ancestor != null; ancestor = ancestor.parent)
            {
                if (ancestorsOfFirst.Contains(ancestor))
                {
                    return ancestor as RectTransform;
                }
            }

            // Null means the two elements share no ancestor. Position, width and colour are then
            // left untouched.
            return null;
        }

        /// <summary>
        /// Puts the quest's rewards into the display container - the item part of the slot grid - and
        /// shows it, or hides it when the quest pays nothing.
        /// </summary>
        /// <param name="storyQuest">The quest being shown, or null when the overlay is cleared while hidden.</param>
        private void RefreshRewards(StoryQuest storyQuest)
        {
            // No display container configured: nothing to show for the item part.
            if (_rewardItemContainer == null)
            {
                if (_rewardAreaObject != null)
                {
                    _rewardAreaObject.SetActive(false);
                }

                return;
            }

            // The container is emptied before the new quest's items are added, so rewards never
            // mix between quests.
            _rewardItemContainer.Clear();

            List<(ItemDefinition, int)> itemRewards = null;
            List<(ItemDefinition, int)> xpRewards = null;
            if (storyQuest != null)
            {
                var resolvedRewards = storyQuest.GetResolvedRewards();
                // Only the item list is kept from the split. XP is gathered separately from the
                // full resolved list just below.
                StoryQuest.SplitRewards(resolvedRewards, out itemRewards, out _);

                // Spendable XP goes to the reward row beside the cards, not into the item container.
                xpRewards = resolvedRewards.FindAll(reward => reward.Item1.IsSpendableXp);
            }

            if (itemRewards != null)
            {
                foreach (var (item, quantity) in itemRewards)
                {
                    // AddItem returns what did not fit. The leftover is only logged, and the
                    // overlay goes on showing the part that fit.
                    var remainder = _rewardItemContainer.AddItem(new ItemStack(item, quantity));
                    if (remainder > 0)
                    {
                        Debug.LogWarning(
                            $"QUEST_OVERLAY : {remainder} of {item.name} did not fit the reward display " +
                            $"container - it is smaller than what {storyQuest.name} awards.", this);
                    }
                }
            }

            var shownCards = RefreshCardRewards(storyQuest, xpRewards);

            SetRewardAreaPosition(storyQuest);

            // Toggled from here instead of by a component on the area itself: such a component runs
            // once, and would stay off after a quest that paid nothing.
            if (_rewardAreaObject != null)
            {
                // Hidden first, so the layout group rebuilding inside the area - fed by the slots as they
                // receive their items - runs while it is inactive.
                _rewardAreaObject.SetActive(false);
                // The area appears when there is at least one item or at least one filled
                // reward-row slot. XP, cards and shelf unlocks all count toward shownCards.
                _rewardAreaObject.SetActive((itemRewards != null && itemRewards.Count > 0) || shownCards > 0);
            }
        }

        /// <summary>
        /// Puts the quest's XP rewards, then its card rewards, then its shelf unlocks into the
        /// reward row, one view of the slot prefab each. A card reward's icon, name and description
        /// are the card's own; XP rewards use the object's GameEntity data.
        /// </summary>
        /// <param name="storyQuest">The quest being shown, or null when the overlay is cleared while hidden.</param>
        /// <param name="xpRewards">The resolved spendable XP rewards</param>
        /// <returns>How many slots were filled: the XP rewards, then the cards, then the unlocks, in
        /// that order.</returns>
        private int RefreshCardRewards(
            StoryQuest storyQuest,
            List<(ItemDefinition, int)> xpRewards)
        {
            ClearCardRewardViews();

            if (storyQuest == null)
            {
                return 0;
            }

            var cardRewards = storyQuest.GetValidCardRewards();

            var unlockedShelves = new List<LibraryShelfDefinition>();
            // A story quest without a Quest passes a null id, and the shelves decide for
            // themselves whether that opens anything.
            var questId = storyQuest.Quest != null ? storyQuest.Quest.Id : null;

            foreach (var shelf in GlobalManager.CardDatabase.GetShelves())
            {
                if (shelf.IsOpenedBy(questId))
                {
                    unlockedShelves.Add(shelf);
                }
            }

            var xpCount = xpRewards?.Count ?? 0;

            // The empty check happens before the prefab check, so a quest that rewards nothing
            // never logs the missing-prefab warning.
            if (cardRewards.Count == 0 && unlockedShelves.Count == 0 && xpCount == 0)
            {
                return 0;
            }

            if (_cardRewardSlotArea == null || _cardRewardSlotPrefab == null)
            {
                Debug.LogWarning(
                    $"QUEST_OVERLAY : {storyQuest.name} rewards cards or XP, but the overlay has no card " +
                    $"reward area or slot prefab - run Tools/Claude/Quest Rewards/Rebuild Scene Objects.", this);
                return 0;
            }

            var loc = GlobalManager.LocalizationManager;
            var shown = 0;

            // XP first, in its resolved order.
            for (var i = 0; i < xpCount; i++)
            {
                var (item, quantity) = xpRewards[i];
                var gameEntity = item.GameEntityReference;
                // Without a GameEntity, the asset name stands in for the title, the description is
                // empty, and the icon falls back to the default card icon.
                var name = gameEntity != null ? loc.GetLocalizedStringOrDefault(gameEntity.Name) : item.name;
                var description = gameEntity != null ? loc.GetLocalizedStringOrDefault(gameEntity.Description) : string.Empty;
                var icon = gameEntity != null ? gameEntity.InventoryIconIllustration : null;

                // On the first slot that fails, the remaining rewards are dropped and the count
                // filled so far is returned. A failure always comes from the prefab, so every
                // later slot would fail too.
                if (!ShowRewardSlot(icon, quantity, name, description))
                {
                    return shown;
                }

                shown++;
            }

            foreach (var entry in cardRewards)
            {
                var cardPrefab = GlobalManager.CardDatabase.GetPrefab(entry.CardId);
                var title = cardPrefab != null
                    ? loc.GetLocalizedStringOrDefault(cardPrefab.Title)
                    : entry.CardId.ToString();

                if (!ShowRewardSlot(entry.Icon, 1, title, loc.GetLocalizedStringOrDefault(CardRewardDescriptionKey)))
                {
                    return shown;
                }

                shown++;
            }

            foreach (var shelf in unlockedShelves)
            {
                // Matches the card count shown on the sidebar button.
                var cardCount = GlobalManager.CardDatabase.GetCardsByShelf(shelf.Id).Count;
                var name = loc.GetLocalizedStringOrDefault(shelf.NameKey);
                var description = loc.GetLocalizedStringOrDefault(
                    ShelfRewardDescriptionKey, CardCountVariable, cardCount, cardCount);

                // A shelf slot shows the shelf's card count as its quantity and takes the default
                // icon.
                if (!ShowRewardSlot(null, cardCount, name, description))
                {
                    return shown;
                }

                shown++;
            }

            return shown;
        }

        /// <summary>
        /// Shows one reward in a fresh slot view. False when the slot prefab has no
        /// InventorySlotController - the remaining rewards of the quest are then left out.
        /// </summary>
        private bool ShowRewardSlot(Sprite icon, int quantity, string tooltipName, string tooltipText)
        {
            // The slot is parented to the reward area before it is checked. A prefab without a
            // controller still leaves an instance there until the next clear.
            var slotObject = Instantiate(_cardRewardSlotPrefab, _cardRewardSlotArea);

            var slotController = slotObject.GetComponent<InventorySlotController>();
            if (slotController == null)
            {
                Debug.LogError("QUEST_OVERLAY : the card reward slot prefab has no InventorySlotController.", this);
                return false;
            }

            // Quantities are forced visible so a card reward of 1 still shows its number beside
            // the item slots.
            slotController.SetAlwaysShowQuantity(true);
            slotController.ShowCustom(
                icon != null ? icon : _defaultCardRewardIcon,
                quantity,
                tooltipName,
                tooltipText);

            return true;
        }

        private void ClearCardRewardViews()
        {
            if (_cardRewardSlotArea == null)
            {
                return;
            }

            // Iterating backwards keeps the remaining indices valid while children are detached.
            for (var i = _cardRewardSlotArea.childCount - 1; i >= 0; i--)
            {
                var child = _cardRewardSlotArea.GetChild(i);
                // Destroy is deferred to the end of the frame, so detaching first keeps the old
                // views out of childCount and out of the layout rebuild that follows.
                child.SetParent(null, false);
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Offsets the reward area by the quest's custom coordinates, measured from the default layout
        /// position, or lets the layout group position it again when the quest has none.
        ///
        /// <para>A custom position pulls the area out of the layout: the group re-applies its arrangement
        /// on its next rebuild, on top of the local offset, and the clear in RefreshRewards rebuilds it.</para>
        /// </summary>
        private void SetRewardAreaPosition(StoryQuest storyQuest)
        {
            // With a null quest, the area keeps whatever position and layout flag it last had.
            if (_rewardAreaObject == null || storyQuest == null)
            {
                return;
            }

            var rewardAreaRect = _rewardAreaObject.transform as RectTransform;
            if (rewardAreaRect == null)
            {
                return;
            }

            var hasCustomPosition = storyQuest.HasCustomRewardPosition;

            var layoutElement = _rewardAreaObject.GetComponent<LayoutElement>();
            if (layoutElement == null && hasCustomPosition)
            {
                // A LayoutElement is added only when a custom position needs one. Without it,
                // ignoreLayout could not be set and the group would keep placing the area.
                layoutElement = _rewardAreaObject.AddComponent<LayoutElement>();
            }

            if (layoutElement != null)
            {
                // This is reset on every quest, so an area pulled out of the layout by one quest
                // rejoins it for the next quest that has no custom position.
                layoutElement.ignoreLayout = hasCustomPosition;
            }

            if (hasCustomPosition)
            {
                if (!_defaultRewardPosition.HasValue)
                {
                    _defaultRewardPosition = rewardAreaRect.anchoredPosition;
                }

                rewardAreaRect.anchoredPosition = storyQuest.CustomRewardPosition;
            }
            else if (_defaultRewardPosition.HasValue)
            {
                rewardAreaRect.anchoredPosition = _defaultRewardPosition.Value;
            }
        }

        /// <summary>
        /// Empties the displayed rewards and the reward area itself, which is otherwise only rebuilt
        /// when a quest is shown.
        /// </summary>
        private void ClearRewards()
        {
            if (_rewardItemContainer != null)
            {
                _rewardItemContainer.Clear();
            }

            ClearCardRewardViews();

            if (_rewardAreaObject != null)
            {
                _rewardAreaObject.SetActive(false);
            }
        }

        /// <summary>
        /// Instances an event prefab and places it above the completed action button.
        /// </summary>
        /// <param name="prefab">The prefab to instantiate.</param>
        /// <returns>The instantiated GameObject.</returns>
        public GameObject InstanceEventPrefab(GameObject prefab)
        {
            // The instance is parented beside the completed button, then moved to the button's
            // world position, so it appears over the button whatever the parent's layout.
            var instance = Instantiate(prefab, _actionButtonCompleted.transform.parent);
            instance.transform.position = _actionButtonCompleted.transform.position;
            return instance;
        }

        /// <summary>
        /// Closes the overlay and deactivates its game object.
        /// </summary>
        public void Close()
        {
            if (_currentStoryQuest != null)
            {
                // Closing resets the quest's progress, so reopening it starts from its first step.
                _currentStoryQuest.ResetProgress();
            }

            _currentStoryQuest = null;

            // Rewards are cleared here because RefreshRewards runs only when a quest is shown.
            ClearRewards();

            gameObject.SetActive(false);
        }

        public void OnCompletedActionButtonClicked()
        {
            CompleteWith(secondaryChoice: false);
        }

        private void CompleteWith(bool secondaryChoice)
        {
            // Without a completed action this does nothing, even when it is reached through the
            // secondary choice.
            if (_currentStoryQuest == null || !_currentStoryQuest.HasCompletedAction)
            {
                return;
            }

            // A terminal activation disables both buttons and leaves the text as it is, so the
            // player cannot act again on a finished quest.
            var wasTerminal = _currentStoryQuest.ActivateCompletedAction(secondaryChoice);
            if (wasTerminal)
            {
                _actionButtonCompleted.interactable = false;
                _actionButtonOngoing.interactable = false;
                return;
            }

            RefreshTitleText();
            RefreshDescriptionText();
            // After a non-terminal step, both buttons are refreshed because the new step may
            // change their text and whether the secondary button shows.
            RefreshCompletedActionButtonText();
            _actionButtonCompleted.interactable = _currentStoryQuest.IsCompletable();
            RefreshSecondaryButton();
        }

        public void OnOngoingActionButtonClicked()
        {
            if (_currentStoryQuest == null)
            {
                return;
            }

            // The buttons are mutually exclusive for now: with a secondary choice the ongoing
            // action never starts, the visitor does the side thing instead.
            if (_currentStoryQuest.OffersSecondaryChoice)
            {
                CompleteWith(secondaryChoice: true);
                return;
            }

            // The button is disabled only on request, while the title and description always
            // refresh to the new step.
            var shouldDisableButton = _currentStoryQuest.ActivateOngoingAction();

            RefreshTitleText();
            RefreshDescriptionText();

            if (shouldDisableButton)
            {
                _actionButtonOngoing.interactable = false;
            }
        }
    }
}
