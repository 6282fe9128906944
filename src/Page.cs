using DG.Tweening;
using UnityEngine;

/// <summary>
/// One screen of a MenuController's page stack. Entering shows its GameObject and exiting hides
/// it, animated by the entry mode unless instant. A page sits under the MenuController that
/// stacks it.
/// </summary>
public class Page : MonoBehaviour
{
    [Tooltip("Hidden when another page is pushed over it, and shown again when that page is popped.")]
    [SerializeField] private bool _exitOnNewPagePush;

    [Tooltip("The page's background shows through: the setting rows on it drop their plates.")]
    [SerializeField] private bool _transparentBackground;

    [SerializeField] private EntryMode _entryMode = EntryMode.DO_NOTHING;

    [Tooltip("SLIDE only: the side the page comes in from and leaves towards.")]
    [SerializeField] private Direction _entryDirection = Direction.NONE;

    [SerializeField] private float _animationDuration = 0.25f;

    private Vector3 _restPosition;
    private bool _restPositionTaken;
    private Tween _tween;
    private bool _exiting;

    public bool TransparentBackground => _transparentBackground;

    internal bool ExitOnNewPagePush => _exitOnNewPagePush;

    /// <summary>
    /// Closes the page at once, leaving the stack of the MenuController above it in step.
    /// </summary>
    public void CloseInstant()
    {
        GetComponentInParent<MenuController>(true).ClosePageInstant(this);
    }

    /// <summary>
    /// Does nothing for a page already shown, so a page uncovered again does not replay its entry.
    /// </summary>
    internal void Enter(bool instant)
    {
        if (gameObject.activeSelf && !_exiting)
        {
            return;
        }

        TakeRestPosition();
        bool wasHidden = !gameObject.activeSelf;
        KillTween();
        gameObject.SetActive(true);

        // Under a hidden menu nobody would see the animation, so the page is shown at once.
        if (instant || _entryMode == EntryMode.DO_NOTHING || !gameObject.activeInHierarchy)
        {
            ApplyShown();
            return;
        }

        // A page caught while leaving turns back from where it is.
        if (wasHidden)
        {
            ApplyHidden();
        }

        _tween = TweenToShown();
    }

    internal void Exit(bool instant)
    {
        if (!gameObject.activeSelf || (_exiting && !instant))
        {
            return;
        }

        TakeRestPosition();
        KillTween();

        if (instant || _entryMode == EntryMode.DO_NOTHING || !gameObject.activeInHierarchy)
        {
            Hide();
            return;
        }

        _exiting = true;
        _tween = TweenToHidden().OnComplete(Hide);
    }

    private void Hide()
    {
        _exiting = false;
        _tween = null;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The position is taken before the page first moves, so slides start from and return to
    /// where the page was placed.
    /// </summary>
    private void TakeRestPosition()
    {
        if (_restPositionTaken)
        {
            return;
        }

        _restPositionTaken = true;
        _restPosition = transform.localPosition;
    }

    private void KillTween()
    {
        _exiting = false;
        if (_tween != null)
        {
            _tween.Kill();
            _tween = null;
        }
    }

    private void ApplyShown()
    {
        switch (_entryMode)
        {
            case EntryMode.SLIDE:
                transform.localPosition = _restPosition;
                break;
            case EntryMode.ZOOM:
                transform.localScale = Vector3.one;
                break;
            case EntryMode.FADE:
                GetCanvasGroup().alpha = 1f;
                break;
        }
    }

    private void ApplyHidden()
    {
        switch (_entryMode)
        {
            case EntryMode.SLIDE:
                transform.localPosition = _restPosition + SlideOffset();
                break;
            case EntryMode.ZOOM:
                transform.localScale = Vector3.zero;
                break;
            case EntryMode.FADE:
                GetCanvasGroup().alpha = 0f;
                break;
        }
    }

    // Menus run on unscaled time, so they still animate while the game is paused.
    private Tween TweenToShown()
    {
        switch (_entryMode)
        {
            case EntryMode.SLIDE:
                return transform.DOLocalMove(_restPosition, _animationDuration).SetUpdate(true);
            case EntryMode.ZOOM:
                return transform.DOScale(Vector3.one, _animationDuration).SetUpdate(true);
            default:
                return GetCanvasGroup().DOFade(1f, _animationDuration).SetUpdate(true);
        }
    }

    private Tween TweenToHidden()
    {
        switch (_entryMode)
        {
            case EntryMode.SLIDE:
                return transform.DOLocalMove(_restPosition + SlideOffset(), _animationDuration).SetUpdate(true);
            case EntryMode.ZOOM:
                return transform.DOScale(Vector3.zero, _animationDuration).SetUpdate(true);
            default:
                return GetCanvasGroup().DOFade(0f, _animationDuration).SetUpdate(true);
        }
    }

    /// <summary>
    /// One page width or height towards the entry direction, so the page starts and ends just
    /// off its own area.
    /// </summary>
    private Vector3 SlideOffset()
    {
        Rect rect = transform is RectTransform rectTransform ? rectTransform.rect : default;
        switch (_entryDirection)
        {
            case Direction.UP:
                return new Vector3(0f, rect.height, 0f);
            case Direction.RIGHT:
                return new Vector3(rect.width, 0f, 0f);
            case Direction.DOWN:
                return new Vector3(0f, -rect.height, 0f);
            case Direction.LEFT:
                return new Vector3(-rect.width, 0f, 0f);
            default:
                return Vector3.zero;
        }
    }

    private CanvasGroup GetCanvasGroup()
    {
        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        return canvasGroup != null ? canvasGroup : gameObject.AddComponent<CanvasGroup>();
    }
}
