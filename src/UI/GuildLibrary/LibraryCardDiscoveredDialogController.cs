/*
 * Shows the pop-up for a newly discovered card. Show fills the texts from the shelf, the hero and
 * the progress counts, raises the dialog above its siblings, draws the card as owned, then starts
 * a reveal in which the card begins enlarged and tweens back to its own scale one frame later. The
 * dialog closes either from the Continue button or from OnCancel. Only OnCancel stamps the current
 * frame, so a page handling the same Cancel press can check ConsumedCancelThisFrame and skip it.
 * Close stops any running reveal and puts the card back to its own scale before hiding the root.
 */
using DG.Tweening;

using Cards;
using Cards.Shelves;

using Enums;


using TMPro;

using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UI.GuildLibrary
{
    /// <summary>
    /// The pop-up shown when one of a hero's cards is discovered: the card itself, which shelf it
    /// belongs to and how far the hero has got. It answers to Continue and to the page's Cancel
    /// shortcut alike, and records the frame a Cancel closed it on.
    /// </summary>
    public class LibraryCardDiscoveredDialogController : MonoBehaviour
    {
        /// <summary>
        /// Root of the whole pop-up: Awake hides it, Show moves it to last sibling and activates
        /// it, Close hides it again.
        /// </summary>
        [SerializeField] private GameObject _dialogRoot;

        [SerializeField] private TMP_Text _headerText;
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private LibraryCardDisplay _card;
        [SerializeField] private TMP_Text _rosterText;
        [SerializeField] private TMP_Text _progressText;

        [SerializeField] private Button _continueButton;
        [SerializeField] private TMP_Text _continueLabel;

        /// <summary>
        /// Set by Show and cleared by Close; OnCancel does nothing while it is false, so a Cancel
        /// with the dialog shut is never marked as consumed.
        /// </summary>
        private bool _isOpen;

        [SerializeField] private Sound.SoundCue _revealCue;

        [Header("Reveal")]
        [Tooltip("The card arrives at this scale and settles to its own.")]
        [SerializeField] private float _revealStartScale = 1.2f;
        /// <summary>
        /// With a start scale of 1.2 and a card base scale of 1, the card appears at 1.2 and
        /// shrinks to 1 over 0.1 seconds.
        /// </summary>
        [SerializeField] private float _revealDuration = 0.1f;
        [SerializeField] private Ease _revealEase = Ease.OutQuad;

        private Tween _revealTween;
        private Coroutine _revealRoutine;
        /// <summary>
        /// Read in Awake before any reveal has scaled the card; if Awake bails out early it stays
        /// at one.
        /// </summary>
        private Vector3 _cardBaseScale = Vector3.one;

        public bool IsOpen => _isOpen;

        /// <summary>
        /// True on the frame a Cancel closed this dialog, so the page listening for the same Cancel
        /// can ignore it.
        /// </summary>
        public bool ConsumedCancelThisFrame => _cancelConsumedFrame == Time.frameCount;

        private void Awake()
        {
            // If any of these three is missing, the rest of the setup is skipped: Continue gets no
            // listener and the root keeps its scene state.
            if (_dialogRoot == null || _continueButton == null || _card == null)
            {
                Debug.LogError($"LIBRARY_CARD_DIALOG : Missing references on {name}", this);
                return;
            }

            _continueButton.onClick.AddListener(Close);

            _cardBaseScale = _card.transform.localScale;

            _dialogRoot.SetActive(false);
        }

        public void Show(LibraryShelfDefinition shelf, HeroId heroId, CardDefinition card)
        {
            // Nothing is shown and _isOpen stays false.
            if (_dialogRoot == null || card == null)
            {
                return;
            }

            string shelfName = LibraryTexts.ShelfName(shelf);
            (int found, int total) = CardLibrary.GetProgress(shelf, heroId);

            SetText(_headerText, LibraryTexts.Get("ui_library_discovered_header", shelfName));
            SetText(_titleText, LibraryTexts.Get("ui_library_discovered_title"));
            SetText(_rosterText, LibraryTexts.Get("ui_library_discovered_roster", LibraryTexts.HeroName(heroId)));
            SetText(_progressText, LibraryTexts.Get("ui_library_discovered_progress", found, total, total - found, shelfName));
            SetText(_continueLabel, LibraryTexts.Get("ui_library_continue"));

            _isOpen = true;
            // Last sibling is drawn on top of the other children of the same parent.
            _dialogRoot.transform.SetAsLastSibling();
            _dialogRoot.SetActive(true);

            _card.Show(card, true);

            // Forces the layout to resize around the new texts now, rather than waiting for the
            // next layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)_dialogRoot.transform);

            PlayReveal();
        }

        private void PlayReveal()
        {
            // Stopped first so a second Show during a reveal does not leave an old coroutine or
            // tween fighting over the scale.
            StopReveal();

            _card.transform.localScale = _cardBaseScale * _revealStartScale;

            // The tween starts on the next frame.
            _revealRoutine = StartCoroutine(StartRevealNextFrame());

            PlayDiscoveredSound();
        }

        public void PlayDiscoveredSound()
        {
            Sound.SoundPlayer.Play(_revealCue, this);
        }

        private System.Collections.IEnumerator StartRevealNextFrame()
        {
            // Waits one frame, so the card is drawn at least once at its enlarged scale before
            // shrinking.
            yield return null;

            // Cleared because the routine is ending, so StopReveal does not try to stop a finished
            // coroutine.
            _revealRoutine = null;

            // SetUpdate(true) runs the tween on unscaled time, so it still plays while
            // Time.timeScale is 0.
            _revealTween = _card.transform
                .DOScale(_cardBaseScale, _revealDuration)
                .SetEase(_revealEase)
                .SetUpdate(true);
        }

        private void StopReveal()
        {
            if (_revealRoutine != null)
            {
                StopCoroutine(_revealRoutine);
                _revealRoutine = null;
            }

            _revealTween?.Kill();
            _revealTween = null;
        }

        public void OnCancel(InputAction.CallbackContext context)
        {
            // Only the started phase counts, so one press closes the dialog once and its performed
            // and canceled callbacks are ignored.
            if (!context.started || !_isOpen)
            {
                return;
            }

            // Stamped before Close so a listener checking later in the same frame sees the Cancel
            // as taken.
            _cancelConsumedFrame = Time.frameCount;
            Close();
        }

        private void Close()
        {
            _isOpen = false;
            StopReveal();

            // The reveal may have left the card scaled: restore its own scale.
            _card.transform.localScale = _cardBaseScale;
            _dialogRoot.SetActive(false);
        }

        /// <summary>
        /// Frame counts start at 0, so -1 keeps ConsumedCancelThisFrame false until the first
        /// Cancel.
        /// </summary>
        private int _cancelConsumedFrame = -1;

        private static void SetText(TMP_Text text, string value)
        {
            if (text != null)
            {
                text.text = value;
            }
        }
    }
}
