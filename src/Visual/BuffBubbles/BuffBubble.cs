/*
 * Shows one buff as a ring with an icon and an optional counter, owned by the bubble bar. Bind
 * picks the icon, sizes icon and mask against the ring, subscribes to the buff's events and fades
 * in. Leave unsubscribes, turns off hovering, fades out and then destroys the object, and
 * OnDestroy reports back through the callback given to Bind. Fades use this component as their
 * tween target and moves use the transform, so either kind can be killed without stopping the
 * other.
 */
using System;
using System.Collections.Generic;
using Buffs.BuffBehaviours;
using DG.Tweening;
using Managers;
using TMPro;
using UI.Buffs;
using UnityEngine;

namespace Visual.BuffBubbles
{
    public class BuffBubble : MonoBehaviour
    {
        [Tooltip("The icon's diameter, as a share of the ring's.")]
        [SerializeField, Range(0.1f, 1f)] private float _iconFill = 0.8f;

        [Tooltip("The mask's diameter, as a share of the ring's: the mask texture is drawn the ring's size.")]
        [SerializeField, Range(0.1f, 1.5f)] private float _maskFill = 1f;

        [SerializeField] private SpriteRenderer _ring;
        [SerializeField] private SpriteRenderer _icon;
        [SerializeField] private SpriteMask _mask;
        [SerializeField] private TextMeshPro _counter;
        [SerializeField] private Collider _hoverCollider;

        private Buffs.BuffBehaviours.BuffBehaviour _buff;
        /// <summary>
        /// Current alpha shared by every part; the fade tween reads it as its start value.
        /// </summary>
        private float _alpha;
        /// <summary>
        /// Set only by Leave; it blocks repeated Leave calls, removes hoverability and makes
        /// OnDisable destroy the object.
        /// </summary>
        private bool _leaving;
        private Action<BuffBubble> _onGone;

        /// <summary>
        /// Static across all bubbles, so each missing-icon name is warned about once per run.
        /// </summary>
        private static readonly HashSet<string> _warnedMissingIcon = new();

        public BuffBehaviour Buff => _buff;

        public Sprite IconSprite => _icon != null ? _icon.sprite : null;

        public bool IsHoverable => !_leaving && _buff != null && isActiveAndEnabled;

        /// The ring's diameter at its native size, before the bar's layout scales it.
        public float NativeDiameter
        {
            get
            {
                if (_ring == null || _ring.sprite == null)
                    return 1f;
                // Floored at 0.0001 so callers can divide by it; a sprite 2 units wide at scale
                // 0.5 gives 1.
                return Mathf.Max(_ring.sprite.bounds.size.x * _ring.transform.localScale.x, 0.0001f);
            }
        }

        /// Called by the bubble bar, which owns the row.
        public void Bind(BuffBehaviour buff, float fadeDuration, Action<BuffBubble> onGone)
        {
            _buff = buff;
            _onGone = onGone;
            _leaving = false;

            // Must come before FitIconAndMask, which reads the chosen icon sprite's bounds.
            ResolveIcon();
            FitIconAndMask();

            _buff.TurnStartEvent += OnTurnStart;
            _buff.BubbleValueChanged += RefreshCounter;
            RefreshCounter();

            if (_hoverCollider != null)
                _hoverCollider.enabled = true;

            // Starts transparent so the fade-in runs from 0.
            SetAlpha(0f);
            FadeTo(1f, fadeDuration);
        }

        /// Fade out, then destroy: the buff ended, or it vanished without one.
        public void Leave(float fadeDuration)
        {
            if (_leaving)
                return;
            _leaving = true;
            Unsubscribe();
            if (_hoverCollider != null)
                _hoverCollider.enabled = false;
            // Destroy at the end of the fade triggers OnDestroy, which notifies the bar.
            FadeTo(0f, fadeDuration, () => Destroy(gameObject));
        }

        /// Reposition inside the bar.
        public void MoveTo(Vector3 localPosition, float duration, bool instant)
        {
            // Ends any running move, so a new position replaces it instead of competing with it.
            DOTween.Kill(transform);
            if (instant || duration <= 0f)
            {
                transform.localPosition = localPosition;
                return;
            }
            transform
                .DOLocalMove(localPosition, duration)
                .SetEase(Ease.OutQuad)
                .SetUpdate(true);
        }

        private void OnDisable()
        {
            // When the bubble is not leaving, alpha is reset to 1, so a bubble disabled mid-fade
            // comes back opaque.
            DOTween.Kill(this);
            DOTween.Kill(transform);

            // A leaving bubble is destroyed: disabling it cuts its fade short, so the
            // object is removed right away.
            if (_leaving)
            {
                Destroy(gameObject);
                return;
            }
            SetAlpha(1f);
        }

        private void OnDestroy()
        {
            DOTween.Kill(this);
            DOTween.Kill(transform);
            // Removing handlers that are already removed does nothing, so this is harmless after
            // Leave.
            Unsubscribe();
            // Cleared after the call so the owner is told only once.
            _onGone?.Invoke(this);
            _onGone = null;
        }

        private void Unsubscribe()
        {
            if (_buff == null)
                return;
            _buff.TurnStartEvent -= OnTurnStart;
            _buff.BubbleValueChanged -= RefreshCounter;
        }

        private void OnTurnStart(BuffTurnEvent eventData)
        {
            RefreshCounter();
        }

        private void RefreshCounter()
        {
            if (_counter == null || _buff == null)
                return;

            // When the buff has no value to show, the counter object is hidden.
            bool visible = _buff.TryGetBubbleValue(out int value);
            _counter.gameObject.SetActive(visible);
            if (visible)
                _counter.SetText(value.ToString());
        }

        /// The carded face when the effect came from a card, else whatever the prefab defines.
        private void ResolveIcon()
        {
            Sprite icon = null;
            // The lookup order is the source card's illustration, then the buff's BuffVisualData
            // sprite, then no icon.
            if (_buff.SourceCardId != global::Enums.CardId.NONE
                && GlobalManager.CardDatabase != null)
            {
                global::Cards.CardDefinition card = GlobalManager.CardDatabase.GetPrefab(_buff.SourceCardId);
                if (card != null)
                    icon = BuffBubbleIconCache.Get(card.Illustration);
            }

            if (icon == null && _buff.TryGetComponent(out BuffVisualData visualData))
                icon = visualData.BuffIllustrationSprite;

            if (icon == null)
            {
                string name = _buff.SourcePrefab != null ? _buff.SourcePrefab.name : _buff.name;
                if (_warnedMissingIcon.Add(name))
                    Debug.LogWarning($"[BuffBubble] '{name}' has no card and no illustration: its bubble shows no icon.", _buff);
            }

            if (_icon != null)
            {
                _icon.sprite = icon;
                _icon.enabled = icon != null;
            }
        }

        /// Cards carry unequally padded art, so every face is resized to the icon's authored
        /// share of the ring, and the mask sized to its own: both from the bounds, not the scale.
        private void FitIconAndMask()
        {
            if (_ring == null || _ring.sprite == null)
                return;

            // The ring sets the reference size for both fits: its sprite width times its scale.
            float ringDiameter = _ring.sprite.bounds.size.x * _ring.transform.localScale.x;

            if (_mask != null && _mask.sprite != null)
            {
                Vector3 maskSize = _mask.sprite.bounds.size;
                _mask.transform.localScale = Vector3.one
                    * (ringDiameter * _maskFill / Mathf.Max(Mathf.Min(maskSize.x, maskSize.y), 0.0001f));
            }

            if (_icon != null && _icon.sprite != null)
            {
                Vector3 iconSize = _icon.sprite.bounds.size;
                // With a ring of 1, _iconFill 0.8 and a 5.12×4 sprite, the shorter side 4 gives a
                // scale of 0.2, and the longer side extends past the share.
                _icon.transform.localScale = Vector3.one
                    * (ringDiameter * _iconFill / Mathf.Max(Mathf.Min(iconSize.x, iconSize.y), 0.0001f));
            }
        }

        /// Drives every part at once; DOTween only animates fields and properties directly,
        /// so each part's alpha goes through SetAlpha.
        private void FadeTo(float target, float duration, TweenCallback onComplete = null)
        {
            DOTween.Kill(this);
            // A zero duration applies the alpha and runs the completion at once, so Leave(0)
            // destroys immediately.
            if (duration <= 0f)
            {
                SetAlpha(target);
                onComplete?.Invoke();
                return;
            }
            // SetUpdate(true) runs on unscaled time, so fades continue while time is paused;
            // SetTarget(this) lets DOTween.Kill(this) stop only fades.
            DOTween
                .To(() => _alpha, SetAlpha, target, duration)
                .SetUpdate(true)
                .SetTarget(this)
                .OnComplete(onComplete);
        }

        private void SetAlpha(float alpha)
        {
            _alpha = alpha;
            if (_ring != null)
                _ring.color = WithAlpha(_ring.color, alpha);
            if (_icon != null)
                _icon.color = WithAlpha(_icon.color, alpha);
            if (_counter != null)
                _counter.alpha = alpha;
        }

        /// <summary>
        /// Color is a struct, so this edits a copy and returns it.
        /// </summary>
        private static Color WithAlpha(Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }
    }
}
