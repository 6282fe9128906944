using System;
using Cards;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.GuildLibrary
{
    /// <summary>
    /// Shows the hovered card again, only bigger. It reuses <see cref="LibraryCardDisplay"/> rather than carrying a second
    /// copy of the layout, so what is zoomed is exactly what the tile under the cursor shows.
    /// </summary>
    /// <remarks>
    /// One shared instance, not one per card: the zoom belongs to the screen, and a card owns it only while the cursor is on it.
    /// Ownership makes the enter/exit ordering between two tiles (the new tile enters before the old one exits) leave it alone.
    ///
    /// Grown with a DOTween scale and fade rather than snapped.
    /// </remarks>
    public class LibraryCardZoom : MonoBehaviour
    {
        [Tooltip("Shown over the card, centred on it. Authored inactive, with a CanvasGroup that blocks no raycast.")]
        [SerializeField] private RectTransform _root;
        [SerializeField] private LibraryCardDisplay _display;

        [Tooltip("How much larger than the card beneath the zoom is drawn: 1.5 is 50% larger.")]
        [SerializeField, Min(1f)] private float _zoomFactor = 1.5f;

        [Tooltip("Seconds to grow in and to shrink out.")]
        [SerializeField, Min(0f)] private float _fadeDuration = 0.1f;

        private UnityEngine.Object _owner;
        private CanvasGroup _group;
        private Vector3 _baseScale;

        private void Awake()
        {
            if (_root == null)
            {
                return;
            }

            _group = _root.GetComponent<CanvasGroup>();
            // It starts hidden whatever state it was authored in; Show is the only thing that
            // activates it.
            _root.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            // Tweens and ownership are dropped so a disabled screen never returns with a
            // half-faded zoom or a stale owner.
            HideNow();
        }

        public void Show(UnityEngine.Object owner, CardDefinition card, LibraryCardDisplay source)
        {
            if (_root == null || _display == null || card == null || source == null)
            {
                return;
            }

            // The owner is recorded before anything else, so a later Hide from the tile that is
            // leaving sees a different owner and does nothing.
            _owner = owner;
            // Any shrink-out still running is killed first, or its OnComplete could deactivate the
            // zoom that was just shown.
            KillTweens();

            _root.gameObject.SetActive(true);
            // Drawn last among its siblings so the zoom sits above every tile, including ones
            // instantiated after it.
            _root.SetAsLastSibling();
            _display.Show(card, true);

            Vector3 target = Place(source);
            // Starting at the target divided by the zoom factor means the grow-in begins at the
            // source tile's drawn size. With a factor of 1.5 and a target of 1.5, it grows from
            // 1.0.
            _baseScale = target / _zoomFactor;
            _root.localScale = _baseScale;
            _root.DOScale(target, _fadeDuration).SetEase(Ease.OutQuad).SetUpdate(true);
            if (_group != null)
            {
                _group.alpha = 0f;
                _group.DOFade(1f, _fadeDuration).SetEase(Ease.OutQuad).SetUpdate(true);
            }
        }

        /// <summary>The owner decides: a tile that is not the one being zoomed says nothing.</summary>
        public void Hide(UnityEngine.Object owner)
        {
            if (owner != _owner || _root == null)
            {
                return;
            }

            _owner = null;
            KillTweens();

            // An inactive zoom, a zero duration or a missing CanvasGroup cannot fade, so it is
            // hidden at once instead.
            if (!_root.gameObject.activeInHierarchy || _fadeDuration <= 0f || _group == null)
            {
                HideNow();
                return;
            }

            _root.DOScale(_baseScale, _fadeDuration).SetEase(Ease.InQuad).SetUpdate(true);
            _group.DOFade(0f, _fadeDuration).SetEase(Ease.InQuad).SetUpdate(true)
                .OnComplete(() =>
                {
                    // Shown again before the fade finished: that show owns a fresh tween, not the one that just ended.
                    if (_owner == null)
                    {
                        HideNow();
                    }
                });
        }

        private void HideNow()
        {
            _owner = null;
            KillTweens();

            if (_root != null)
            {
                _root.gameObject.SetActive(false);
            }
        }

        private void KillTweens()
        {
            if (_root != null)
            {
                _root.DOKill();
            }
            if (_group != null)
            {
                _group.DOKill();
            }
        }

        /// <summary>
        /// Places the zoom over the source's footprint, at the footprint's size, scaled by the zoom factor and the ratio of
        /// the two displays' card scales, then keeps it inside the root canvas.
        /// </summary>
        private Vector3 Place(LibraryCardDisplay source)
        {
            RectTransform footprint = source.Area;

            // The ratio of card scales keeps the zoom relative to what the source tile actually draws.
            float ratio = _display.CardScale > 0f ? source.CardScale / _display.CardScale : 1f;
            Vector3 scale = footprint.lossyScale * (_zoomFactor * ratio);
            // Local scale is the wanted world scale divided by the parent's world scale. A parent
            // axis of zero leaves that axis at 1.
            Vector3 parent = _root.parent != null ? _root.parent.lossyScale : Vector3.one;

            // The zoom takes the footprint's unscaled size, so all enlargement comes from
            // localScale alone.
            _root.sizeDelta = footprint.rect.size;
            _root.localScale = new Vector3(
                parent.x != 0f ? scale.x / parent.x : 1f,
                parent.y != 0f ? scale.y / parent.y : 1f,
                1f);
            _root.position = footprint.TransformPoint(footprint.rect.center);
            KeepInsideCanvas();

            // The returned value is the full zoomed scale; Show tweens toward it.
            return _root.localScale;
        }

        /// <summary>
        /// Shifts the zoom back inside the root canvas wherever it would stick out past an edge.
        /// </summary>
        private void KeepInsideCanvas()
        {
            Canvas canvas = _root.GetComponentInParent<Canvas>();
            if (canvas == null)
            {
                return;
            }

            // The root canvas, not the nearest one, so a nested canvas cannot clamp the zoom to a
            // smaller area.
            RectTransform bounds = (RectTransform)canvas.rootCanvas.transform;
            Vector3[] area = new Vector3[4];
            Vector3[] zoom = new Vector3[4];
            bounds.GetWorldCorners(area);
            _root.GetWorldCorners(zoom);

            Vector3 offset = Vector3.zero;
            // Corner 0 is bottom-left and corner 2 is top-right. When the zoom is wider than the
            // canvas, only the left edge is corrected.
            if (zoom[0].x < area[0].x)
            {
                offset.x = area[0].x - zoom[0].x;
            }
            else if (zoom[2].x > area[2].x)
            {
                offset.x = area[2].x - zoom[2].x;
            }
            if (zoom[0].y < area[0].y)
            {
                offset.y = area[0].y - zoom[0].y;
            }
            else if (zoom[2].y > area[2].y)
            {
                offset.y = area[2].y - zoom[2].y;
            }

            _root.position += offset;
        }
    }
}
