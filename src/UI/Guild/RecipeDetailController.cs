/*
 * Shows one Alchemist recipe chosen through Show and keeps its cost widgets and craft button
 * current. Show stores the recipe and Refresh fills every text and icon from it. RefreshCosts also
 * runs on its own on enable, on vault slot or spendable XP changes, and after each craft attempt,
 * rebuilding the widgets and re-deciding whether crafting is allowed. A successful craft starts a
 * cooldown that keeps the button locked until Update unlocks it.
 */
using System.Collections.Generic;
using Helpers;
using Guild.Alchemy;
using Managers;
using Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Guild
{
    /// <summary>
    /// Renders the selected Alchemist recipe's outcome, name, family, description, ingredient costs and
    /// craft affordance. Ingredient costs are shown as CostWidgetController instances, rebuilt on every
    /// refresh.
    /// </summary>
    public class RecipeDetailController : MonoBehaviour
    {
        [SerializeField] private Image _outcomeIconImage;
        [SerializeField] private TMP_Text _outcomeQuantityText;
        [SerializeField] private TMP_Text _nameText;
        [SerializeField] private TMP_Text _familyText;
        [SerializeField] private TMP_Text _descriptionText;

        [SerializeField] private RectTransform _costArea;
        [SerializeField] private CostWidgetController _costWidgetPrefab;

        [SerializeField] private Button _craftButton;
        [SerializeField] private float _craftCooldownSeconds = 0.5f;

        private readonly List<CostWidgetController> _spawnedCostWidgets = new();
        private RecipeDefinition _recipe;
        /// <summary>
        /// Time.time at which the cooldown ends; 0 means none is pending, which lets Update run its
        /// unlock only once.
        /// </summary>
        private float _craftCooldownEndTime;

        private void Awake()
        {
            _craftButton.onClick.AddListener(OnCraftClicked);
        }

        private void OnDestroy()
        {
            _craftButton.onClick.RemoveListener(OnCraftClicked);
        }

        private void OnEnable()
        {
            // Subscribed only while enabled; RefreshCosts runs straight away to catch vault or XP
            // changes missed while hidden.
            GlobalManager.GuildLogic.VaultItemContainer.OnSlotChanged += OnVaultSlotChanged;
            AccountData.OnSpendableXpChanged += RefreshCosts;
            RefreshCosts();
            RebuildLayout();
        }

        private void OnDisable()
        {
            // The vault subscription is removed only while GlobalManager still exists; the static
            // XP event is unsubscribed either way.
            if (GlobalManager.Instance != null)
            {
                GlobalManager.GuildLogic.VaultItemContainer.OnSlotChanged -= OnVaultSlotChanged;
            }

            AccountData.OnSpendableXpChanged -= RefreshCosts;
        }

        public void Show(RecipeDefinition recipe)
        {
            _recipe = recipe;
            Refresh();
        }

        private void Refresh()
        {
            if (_recipe == null)
            {
                return;
            }

            // The icon is hidden rather than left blank when the outcome has no item or entity
            // reference.
            Sprite outcomeIcon = _recipe.Outcome.Item != null && _recipe.Outcome.Item.GameEntityReference != null
                ? _recipe.Outcome.Item.GameEntityReference.InventoryIconIllustration
                : null;
            _outcomeIconImage.sprite = outcomeIcon;
            _outcomeIconImage.enabled = outcomeIcon != null;

            // The outcome quantity is passed to the lookup with the name key, and the result is
            // coloured by the item's quality.
            _nameText.text = ItemQualityHelper.ColorName(
                GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_recipe.NameKey, _recipe.Outcome.Quantity),
                _recipe.Outcome.Item);
            RefreshOutcomeFamily();
            _descriptionText.text = ItemBonusTextHelper.AppendBonusLines(
                GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_recipe.DescriptionKey),
                _recipe.Outcome.Item);
            RefreshOutcomeQuantity();
            RefreshCosts();
            RebuildLayout();
        }

        private void RebuildLayout()
        {
            // Coroutines cannot start on an inactive object, so a hidden panel skips the rebuild
            // until OnEnable runs it.
            if (!isActiveAndEnabled) return;

            // Bake the description's INITIAL height before the rebuild so it is the same height as when
            // the recipe is re-selected and rebuilt - that rebuild always ran after the TMP mesh had been
            // laid out, so our first build derived the wrap width differently. ForceRebuildLayoutImmediate
            // rearranges UI but never re-meshes, so it cannot fix this itself; the refresh has to come first.
            if (_descriptionText != null)
            {
                _descriptionText.ForceMeshUpdate();
            }

            // Hands this panel's own RectTransform to the helper's coroutine, which is why the
            // active check above is needed.
            StartCoroutine(LayoutRebuildHelper.RebuildNextFrame((RectTransform)transform));
        }

        private void RefreshOutcomeFamily()
        {
            if (_familyText == null) return;

            if (!EntityFamilyHelper.TryGetFamilyLabel(_recipe.Outcome.Item, out string familyLabel, out Color familyColor))
            {
                _familyText.text = string.Empty;
                _familyText.gameObject.SetActive(false);
                return;
            }

            _familyText.text = familyLabel;
            _familyText.color = familyColor;
            _familyText.gameObject.SetActive(true);
        }

        private void RefreshOutcomeQuantity()
        {
            if (_outcomeQuantityText == null) return;

            int quantity = _recipe.Outcome.Quantity;
            _outcomeQuantityText.text = $"x{quantity}";
            // The badge only appears above one: an outcome of 3 shows 'x3', an outcome of 1 shows
            // nothing.
            _outcomeQuantityText.gameObject.SetActive(quantity > 1);
        }

        /// <summary>
        /// Sets the cost grid's row height to the widget prefab's height, keeping the cell width;
        /// skipped without a GridLayoutGroup or when the prefab rect reports no height.
        /// </summary>
        private void ApplyCostGridCellHeight()
        {
            var grid = _costArea.GetComponent<GridLayoutGroup>();
            if (grid == null || _costWidgetPrefab == null) return;

            float widgetHeight = ((RectTransform)_costWidgetPrefab.transform).rect.height;
            if (widgetHeight <= 0f) return;

            grid.cellSize = new Vector2(grid.cellSize.x, widgetHeight);
        }

        private void RefreshCosts()
        {
            ApplyCostGridCellHeight();

            foreach (var widget in _spawnedCostWidgets)
            {
                if (widget != null)
                {
                    Destroy(widget.gameObject);
                }
            }
            _spawnedCostWidgets.Clear();

            // Without a recipe no widgets are built, but the button is still updated, which locks
            // it.
            if (_recipe == null)
            {
                UpdateCraftButtonState();
                return;
            }

            AlchemyCraftingLogic crafting = GlobalManager.AlchemyCraftingLogic;
            foreach (RecipeIngredient ingredient in _recipe.Ingredients)
            {
                CostWidgetController widget = Instantiate(_costWidgetPrefab, _costArea);
                widget.Setup(ingredient, crafting.GetOwnedQuantity(ingredient));
                _spawnedCostWidgets.Add(widget);
            }

            UpdateCraftButtonState();
        }

        private bool IsOnCraftCooldown => Time.time < _craftCooldownEndTime;

        private void UpdateCraftButtonState()
        {
            _craftButton.interactable = _recipe != null && !IsOnCraftCooldown && GlobalManager.AlchemyCraftingLogic.CanCraft(_recipe);
        }

        private void Update()
        {
            // Acts only once a cooldown was set and has passed: a craft at time 10 with 0.5 s sets
            // the end to 10.5, and the first frame at 10.5 or later resets it to 0 and unlocks the
            // button, which would otherwise stay locked until the next cost refresh.
            if (_craftCooldownEndTime <= 0f || IsOnCraftCooldown)
            {
                return;
            }

            // The cooldown has just ended: clear it and refresh the craft button once.
            _craftCooldownEndTime = 0f;
            UpdateCraftButtonState();
        }

        private void OnVaultSlotChanged(int slotIndex)
        {
            // The slot index is ignored; any vault change rebuilds every cost.
            RefreshCosts();
        }

        private void OnCraftClicked()
        {
            if (IsOnCraftCooldown)
            {
                return;
            }

            // Only a successful craft starts the cooldown; costs are refreshed either way so owned
            // counts and the button reflect the attempt.
            if (GlobalManager.AlchemyCraftingLogic.TryCraft(_recipe))
            {
                _craftCooldownEndTime = Time.time + _craftCooldownSeconds;
            }

            RefreshCosts();
        }
    }
}
