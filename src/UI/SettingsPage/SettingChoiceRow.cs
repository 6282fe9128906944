using System.Collections.Generic;
using Settings;
using UnityEngine;
using UnityEngine.UI;

namespace UI.SettingsPage
{
    /// <summary>
    /// A row for an option that chooses from a short list of values. The arrows step to the
    /// next or previous choice, wrapping round.
    ///
    /// A click on the value opens the list (SettingChoiceList), one item per line, the current
    /// one lit. Stepping with the arrows opens the list too, or moves its highlight when it is
    /// already open.
    ///
    /// The value shown is the label's text when the choice has one; the choice's own text when
    /// it does not; the stored value for one that is not in the declared list.
    /// </summary>
    public class SettingChoiceRow : SettingRow
    {
        [SerializeField] private Button _previousButton;
        [SerializeField] private Button _nextButton;
        [SerializeField] private TMPro.TMP_Text _valueText;

        [Tooltip("The list a click on the value opens: Assets/Prefabs/UI/Settings/Rows/SettingChoiceList, whose own SettingChoiceListView names the item prefab. Both are built by Tools/Claude/Settings/Build Choice List Prefabs and are the designer's from then on.")]
        [SerializeField] private SettingChoiceListView _listPrefab;

        private void Awake()
        {
            if (_previousButton != null)
                _previousButton.onClick.AddListener(() => Step(-1));
            if (_nextButton != null)
                _nextButton.onClick.AddListener(() => Step(1));
            if (_valueText != null)
            {
                // The value text takes raycasts so that a click on it reaches the button.
                _valueText.raycastTarget = true;

                Button valueButton = _valueText.GetComponent<Button>();
                if (valueButton == null)
                {
                    valueButton = _valueText.gameObject.AddComponent<Button>();
                    // The value takes no highlight of its own - the arrows do.
                    valueButton.transition = Selectable.Transition.None;
                }
                valueButton.onClick.AddListener(() => OpenList(false));
            }
        }

        /// <summary>
        /// A list left open by this row would outlive it, so disabling the row closes it.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();

            SettingChoiceList.CloseIfOwnedBy(this);
        }

        /// <summary>
        /// temporary is passed through to SettingChoiceList.Open: false for a click on the value,
        /// true when an arrow step opens the list.
        /// </summary>
        private void OpenList(bool temporary)
        {
            if (!IsBound)
                return;

            // A list of fewer than two choices gives nothing to pick, so no list opens.
            IReadOnlyList<SettingChoice> choices = Definition.GetChoices();
            if (choices.Count < 2)
                return;

            string[] labels = new string[choices.Count];
            for (int index = 0; index < choices.Count; index++)
                labels[index] = Describe(choices[index]);

            // The list is anchored to the value's parent when it has a RectTransform, and to the
            // value text itself otherwise.
            RectTransform anchor = _valueText.transform.parent as RectTransform ?? (RectTransform)_valueText.transform;
            SettingChoiceList.Open(this, anchor, _listPrefab, labels, IndexOf(choices, SettingsService.GetShown(_key)),
                                   index =>
                                   {
                                       // The choices are read again when an item is picked, so an
                                       // index past the end of the current list sets nothing.
                                       IReadOnlyList<SettingChoice> current = Definition.GetChoices();
                                       if (index >= 0 && index < current.Count)
                                           SettingsService.Set(_key, current[index].Value);
                                   },
                                   temporary);
        }

        private void Step(int direction)
        {
            if (!IsBound)
                return;

            IReadOnlyList<SettingChoice> choices = Definition.GetChoices();
            if (choices.Count == 0)
                return;

            string value = SettingsService.GetShown(_key);
            int current = IndexOf(choices, value);
            // A stored value not in the list steps to the first choice going forward and to the
            // last going back. Otherwise it wraps: with 3 choices, stepping back from index 0
            // gives (0 - 1 + 3) % 3 = 2.
            int next = current < 0
                ? direction > 0 ? 0 : choices.Count - 1
                : (current + direction + choices.Count) % choices.Count;
            SettingsService.Set(_key, choices[next].Value);

            // When the list is there, the highlight follows the arrows; otherwise the list opens.
            if (SettingChoiceList.IsOpenFor(this))
                SettingChoiceList.ShowCurrent(this, next);
            else
                OpenList(true);
        }

        protected override void Refresh(string value)
        {
            if (_valueText == null)
                return;

            IReadOnlyList<SettingChoice> choices = Definition.GetChoices();
            int current = IndexOf(choices, value);

            // A value not in the declared list is shown as stored, and a null one as empty text.
            _valueText.text = current >= 0 ? Describe(choices[current]) : value ?? string.Empty;

            // A single choice can still be stepped to while the stored value is something else;
            // once it is selected there is nowhere to step.
            bool canStep = choices.Count > 1 || (choices.Count == 1 && current < 0);
            if (_previousButton != null) _previousButton.interactable = canStep;
            if (_nextButton != null) _nextButton.interactable = canStep;
        }

        private static int IndexOf(IReadOnlyList<SettingChoice> choices, string value)
        {
            for (int index = 0; index < choices.Count; index++)
            {
                if (choices[index].Value == value)
                    return index;
            }
            return -1;
        }

        private static string Describe(SettingChoice choice)
        {
            // A label key wins over the choice's text, and the text over its raw value.
            string label = string.IsNullOrEmpty(choice.LabelKey)
                ? choice.Text ?? choice.Value
                : Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(choice.LabelKey);

            if (choice.Tint == null)
                return label;

            Color color = choice.Tint.Value;
            // The tint is written as a TextMeshPro rich-text color tag of RGB only, so the tint's
            // alpha is dropped.
            return $"<color=#{ColorUtility.ToHtmlStringRGB(color)}>{label}</color>";
        }
    }
}
