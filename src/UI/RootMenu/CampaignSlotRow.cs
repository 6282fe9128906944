/*
 * Renders one save slot of the campaign list and sends its button clicks back to the list. The
 * list calls Bind with a slot number, an entry (null for an empty slot) and a mode. Bind switches
 * the filled and empty objects, the buttons, the act illustration and the texts built by
 * CampaignTexts, and reuses a pooled set of hero icons. Pointer enter and exit set a hover target,
 * and Update fades the act background toward it each frame. Awake adds the button listeners once;
 * they read the bound entry and mode at click time, so the same row can be rebound freely.
 */
using System.Collections.Generic;
using Enums;
using Heroes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.RootMenu
{
    /// <summary>
    /// One row of the campaign list: a filled save slot as a small cover page
    /// (slot number · guild · prestige / act · party heroes / last session) or an empty slot.
    /// </summary>
    public class CampaignSlotRow : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
    {
        /// <summary>Localization key of the load button's label on a plain campaign list.</summary>
        public const string LoadLabelKey = "ui_campaign_load";

        [SerializeField] private TMP_Text _slotText;
        [SerializeField] private GameObject _filled;
        [SerializeField] private GameObject _empty;
        [SerializeField] private TMP_Text _emptyText;
        [SerializeField] private TMP_Text _guildText;
        [SerializeField] private TMP_Text _prestigeText;
        [SerializeField] private TMP_Text _actText;
        [SerializeField] private TMP_Text _lastSessionText;
        [SerializeField] private Transform _heroIconParent;
        [SerializeField] private Image _heroIconPrefab;
        [SerializeField] private Button _primaryButton;
        [SerializeField] private TMP_Text _primaryLabel;
        [SerializeField] private Button _deleteButton;

        [Tooltip("The object holding the act background (the masked area inside the frame): shown only on a filled slot whose act has an illustration.")]
        [SerializeField] private GameObject _actBackgroundRoot;

        [Tooltip("The act illustration, cropped to the area by an AspectRatioFitter (Envelope Parent) beside it, whose ratio is set from the sprite.")]
        [SerializeField] private Image _actBackground;

        [Tooltip("The component shown while the pointer is over a filled slot (the frame's UIEffect), as the Library's shelf slots do.")]
        [SerializeField] private Behaviour _hoverEffect;

        [Tooltip("Colour the act background fades to while the pointer is over a filled slot. At rest it has the colour authored on the image.")]
        [SerializeField] private Color _hoverBackgroundColor = Color.white;

        [Tooltip("Seconds the act background's colour takes to fade, each way, on unscaled time.")]
        [SerializeField] private float _hoverBackgroundFadeDuration = 0.2f;

        private CampaignListController _list;
        private Campaigns.CampaignIndexEntry _entry;
        private CampaignListMode _mode;
        /// <summary>
        /// Hover target set by the pointer handlers; Update moves _hoverProgress toward 1 while
        /// this is true and toward 0 while false.
        /// </summary>
        private bool _hovered;
        /// <summary>
        /// Blend factor from 0 (idle colour) to 1 (hover colour), always kept within that range by
        /// MoveTowards.
        /// </summary>
        private float _hoverProgress;
        /// <summary>
        /// Icon instances created so far. Rebinding reuses them in order and only hides the
        /// surplus, so the list grows to the largest number of icons ever shown and never shrinks.
        /// </summary>
        private readonly List<Image> _heroIcons = new List<Image>();
        private Color _backgroundIdleColor = Color.white;

        /// <summary>Hides the effect whatever the slot state, and un-tints the background: the same object is pooled across filled and empty slots.</summary>
        private void OnDisable()
        {
            // Update does not run on a disabled object, so the fade could not finish by itself;
            // progress is zeroed and the colour is written at once.
            SetHover(false);
            _hoverProgress = 0f;
            ApplyBackgroundColor();
        }

        /// <summary>Fades the background between its authored colour and the hover one. Same colour whilst idle, so an empty slot never runs this.</summary>
        private void Update()
        {
            float target = _hovered ? 1f : 0f;
            // Once progress reaches its target the method returns early, so a row at rest writes
            // no colour each frame.
            if (Mathf.Approximately(_hoverProgress, target))
            {
                return;
            }

            // Step is the fraction of the fade covered this frame. With 0.2 s and a 0.016 s frame
            // it is 0.08, so a full fade takes about 13 frames. A zero or negative duration gives
            // a step of 1, an instant jump. Unscaled time keeps the fade running when
            // Time.timeScale is 0.
            float step = _hoverBackgroundFadeDuration > 0f ? Time.unscaledDeltaTime / _hoverBackgroundFadeDuration : 1f;
            // MoveTowards never overshoots the target, and a reversal midway continues from the
            // current progress rather than restarting.
            _hoverProgress = Mathf.MoveTowards(_hoverProgress, target, step);
            ApplyBackgroundColor();
        }

        private void ApplyBackgroundColor()
        {
            if (_actBackground != null)
            {
                _actBackground.color = Color.Lerp(_backgroundIdleColor, _hoverBackgroundColor, _hoverProgress);
            }
        }

        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Only a filled slot reacts to the pointer; exit always clears the hover, whatever the
            // slot state.
            if (_entry != null)
            {
                SetHover(true);
            }
        }

        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            SetHover(false);
        }

        private void SetHover(bool hovered)
        {
            _hovered = hovered;
            if (_hoverEffect != null)
            {
                _hoverEffect.enabled = hovered;
            }
        }

        private void Awake()
        {
            if (_actBackground != null)
            {
                // Captures the colour authored on the image before anything tints it, so progress
                // 0 restores exactly that colour.
                _backgroundIdleColor = _actBackground.color;
            }

            if (_primaryButton != null)
            {
                // Added once; OnPrimary reads _list, _entry and _mode when clicked, so later Bind
                // calls need no listener changes.
                _primaryButton.onClick.AddListener(OnPrimary);
            }

            if (_deleteButton != null)
            {
                // The lambda reads _list and _entry at click time; before any Bind, _list is null
                // and the click does nothing.
                _deleteButton.onClick.AddListener(() => _list?.Delete(_entry));
            }
        }

        /// <summary>Fills the row for one slot: the entry, or null for an empty slot.</summary>
        public void Bind(CampaignListController list, int slot, Campaigns.CampaignIndexEntry entry, CampaignListMode mode)
        {
            _list = list;
            _entry = entry;
            _mode = mode;

            if (_slotText != null) { _slotText.text = CampaignTexts.Slot(slot); }

            bool filled = entry != null;
            // A row rebound from filled to empty may still be hovered, and its later pointer enter
            // is ignored, so the effect is switched off here and Update fades the background back.
            if (!filled)
            {
                SetHover(false);
            }
            if (_filled != null) { _filled.SetActive(filled); }
            if (_empty != null) { _empty.SetActive(!filled); }
            if (_emptyText != null) { _emptyText.text = CampaignTexts.EmptySlot(); }

            if (_primaryButton != null) { _primaryButton.gameObject.SetActive(filled); }
            // Delete is offered only when loading; in Replace mode a filled row shows only the
            // primary button.
            if (_deleteButton != null) { _deleteButton.gameObject.SetActive(filled && mode == CampaignListMode.Load); }

            // Passing null for an empty slot hides the whole act background.
            ShowActBackground(filled ? ActIllustration(entry.Act) : null);

            if (!filled)
            {
                // A null list makes ShowHeroes hide every pooled icon through its trailing loop.
                ShowHeroes(null);
                return;
            }

            SetText(_guildText, CampaignTexts.GuildLabel(entry));
            SetText(_prestigeText, CampaignTexts.Prestige(entry));
            SetText(_actText, CampaignTexts.Act(entry));
            SetText(_lastSessionText, CampaignTexts.LastSession(entry));

            // The label key follows the mode: LoadLabelKey in Load mode, the replace key in any
            // other mode.
            SetText(_primaryLabel, Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(mode == CampaignListMode.Load ? LoadLabelKey : "ui_campaign_replace"));
            ShowHeroes(entry.Heroes);
        }

        private void OnPrimary()
        {
            // Covers a click on an unbound row or on a row bound as empty.
            if (_list == null || _entry == null)
            {
                return;
            }

            // Every mode other than Load is handled as a replace.
            if (_mode == CampaignListMode.Load)
            {
                _list.Load(_entry);
            }
            else
            {
                _list.Replace(_entry);
            }
        }

        /// <summary>The tiny per-hero icons, from the hero definitions' avatars (the prefab instantiated per hero, none when unresolvable).</summary>
        private void ShowHeroes(List<HeroId> heroes)
        {
            // Counts icons actually filled. Heroes with no definition or avatar are skipped and
            // use no icon: for heroes A, B and C with B lacking an avatar, icons 0 and 1 show A
            // and C, and any icon 2 left from an earlier bind is hidden.
            int shown = 0;
            if (heroes != null && _heroIconPrefab != null && _heroIconParent != null)
            {
                foreach (HeroId heroId in heroes)
                {
                    HeroDefinition definition = FindHero(heroId);
                    if (definition == null || definition.Avatar == null)
                    {
                        continue;
                    }

                    // A new instance is created only when the pool has no icon at this index.
                    if (_heroIcons.Count <= shown)
                    {
                        _heroIcons.Add(Instantiate(_heroIconPrefab, _heroIconParent));
                    }

                    Image icon = _heroIcons[shown++];
                    icon.sprite = definition.Avatar;
                    icon.gameObject.SetActive(true);
                }
            }

            // Hides icons left over from an earlier bind with more heroes, or all of them when
            // nothing was shown.
            for (int i = shown; i < _heroIcons.Count; i++)
            {
                _heroIcons[i].gameObject.SetActive(false);
            }
        }

        /// <summary>The illustration for an act, from the campaign config's list; null when there is none (or no bootstrap).</summary>
        private static Sprite ActIllustration(int act)
        {
            // With no bootstrap instance the config is null and the act gets no illustration.
            Campaigns.CampaignConfig config = Campaigns.CampaignBootstrap.Instance != null ? Campaigns.CampaignBootstrap.Instance.CampaignConfig : null;
            return config != null ? config.ActIllustration(act) : null;
        }

        /// <summary>
        /// Shows the act background with this illustration, hiding the whole background when there is none. The illustration is cropped to the area, not
        /// stretched: its AspectRatioFitter (Envelope Parent) is set from the sprite's rect.
        /// </summary>
        public void ShowActBackground(Sprite illustration)
        {
            // Needs both a sprite and the image; the root is hidden when either is missing.
            bool shown = illustration != null && _actBackground != null;
            if (_actBackgroundRoot != null)
            {
                _actBackgroundRoot.SetActive(shown);
            }

            if (!shown)
            {
                return;
            }

            _actBackground.sprite = illustration;
            // The ratio comes from the sprite's rect: a 1920×1080 sprite gives about 1.78. The
            // height check avoids dividing by zero; without a fitter only the sprite is assigned.
            if (_actBackground.TryGetComponent<AspectRatioFitter>(out AspectRatioFitter fitter) && illustration.rect.height > 0f)
            {
                fitter.aspectRatio = illustration.rect.width / illustration.rect.height;
            }
        }

        private static HeroDefinition FindHero(HeroId heroId)
        {
            Dictionary<HeroId, HeroDefinition> definitions = HeroManager.GetHeroDefinitions();
            // An unknown id or a null dictionary yields null, which ShowHeroes skips.
            return definitions != null && definitions.TryGetValue(heroId, out HeroDefinition definition) ? definition : null;
        }

        private static void SetText(TMP_Text text, string value)
        {
            // Unassigned text fields are skipped, so any of them can be left empty in the prefab.
            if (text != null)
            {
                text.text = value;
            }
        }
    }
}
