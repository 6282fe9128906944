using System;
using System.Collections.Generic;
using Buffs.BuffBehaviours;
using DG.Tweening;
using Encounters;
using Managers;
using UI.Buffs;
using UnityEngine;
using Events;

namespace Visual.BuffBubbles
{
    /// One encounter's buff bubbles, laid out in a row.
    public class BuffBubbleBar : MonoBehaviour
    {
        [SerializeField] private BuffBubble _bubblePrefab;

        [Header("Layout")]
        [Tooltip("Where the row's apex sits relative to the encounter's origin, in world units. " +
                 "The board lies on XZ with Y up, so Y lifts the row off the floor and Z moves it towards the top of the screen.")]
        [SerializeField] private Vector3 _worldOffset = new(0f, 2.2f, 3f);
        [Tooltip("A bubble's diameter, in the row's units.")]
        [SerializeField, Min(0.01f)] private float _bubbleDiameter = 1.32f;
        [Tooltip("Space between two bubbles, measured along the arc.")]
        [SerializeField, Min(0f)] private float _gap = 0.08f;
        [Tooltip("Radius of the upward arc the row is laid on. 0 lays the bubbles in a straight row.")]
        [SerializeField, Min(0f)] private float _arcRadius = 2f;

        [Header("Fades")]
        [SerializeField, Min(0f)] private float _fadeDuration = 0.25f;

        [Header("Zoom")]
        [Tooltip("Camera distance at which the row is drawn at its authored size.")]
        [SerializeField, Min(0.01f)] private float _referenceDistance = 15f;
        [Tooltip("0: the row shrinks with distance like a world object. 1: it keeps its size on screen.")]
        [SerializeField, Range(0f, 1f)] private float _zoomCompensation = 0.5f;

        [Header("Hover")]
        [Tooltip("The row's scale while its encounter, or one of its bubbles, is under the pointer.")]
        [SerializeField, Min(0.01f)] private float _hoverScale = 1.5f;
        [SerializeField, Min(0f)] private float _hoverScaleDuration = 0.12f;

        private readonly List<BuffBubble> _bubbles = new();

        /// Bubbles whose buff ended and that are fading out: they stay in the scene
        /// until the fade is over, so the row stays up for them.
        private readonly List<BuffBubble> _leaving = new();

        /// <summary>
        /// The parent the row follows; set once, because the bar is instantiated under its host.
        /// </summary>
        private Transform _host;
        private EncounterController _encounter;
        private Camera _camera;
        private float _hoverFactor = 1f;
        private bool _ended;

        public IReadOnlyList<BuffBubble> Bubbles => _bubbles;

        /// The encounter's whole bubble API: everything the encounter holds may have
        /// a live buff. Bubbles are made up for those that show one, the extra ones
        /// vanish, and the rest stay.
        public static void Present(Transform host, IReadOnlyList<BuffBehaviour> buffs)
        {
            if (host == null)
                return;

            List<BuffBehaviour> shown = Filter(buffs);
            // Inactive children are searched too, so a disabled bar is reused instead of a second
            // one being spawned.
            BuffBubbleBar bar = host.GetComponentInChildren<BuffBubbleBar>(true);
            if (bar == null)
            {
                // Nothing to show: don't spawn a prefab just to hide it.
                if (shown.Count == 0)
                    return;

                BuffBubbleBar prefab = GlobalManager.GameSettings != null
                    ? GlobalManager.GameSettings.BuffBubbleBarPrefab
                    : null;
                if (prefab == null)
                {
                    Debug.LogWarning("[BuffBubbleBar] GameSettings names no buff bubble bar prefab: no bubbles are shown.");
                    return;
                }
                bar = Instantiate(prefab, host);
                // Drops the "(Clone)" suffix.
                bar.name = prefab.name;
            }
            bar.SetBuffs(shown);
        }

        private static List<BuffBehaviour> Filter(IReadOnlyList<BuffBehaviour> buffs)
        {
            var shown = new List<BuffBehaviour>();
            if (buffs == null)
                return shown;

            foreach (BuffBehaviour buff in buffs)
                if (buff != null && buff.TryGetComponent(out BuffVisualData visual) && visual.ShowBubble)
                    shown.Add(buff);
            return shown;
        }

        private void Awake()
        {
            EnsureHost();
            // Subscribed in Awake and removed in OnDestroy, so a disabled bar still hears its
            // encounter end.
            GameEventDispatcher.OnEncounterEnd += OnEncounterEnd;
        }

        private void EnsureHost()
        {
            if (_host != null)
                return;
            _host = transform.parent;
            _encounter = GetComponentInParent<EncounterController>(true);
        }

        private void OnDestroy()
        {
            DOTween.Kill(this);
            GameEventDispatcher.OnEncounterEnd -= OnEncounterEnd;
        }

        public void SetHovered(bool hovered)
        {
            float target = hovered ? _hoverScale : 1f;
            DOTween.Kill(this);
            // A disabled bar's LateUpdate would not run, so the factor is set at once instead of
            // tweened.
            if (_hoverScaleDuration <= 0f || !isActiveAndEnabled)
            {
                _hoverFactor = target;
                return;
            }
            DOTween.To(() => _hoverFactor, v => _hoverFactor = v, target, _hoverScaleDuration)
                .SetUpdate(true)
                .SetTarget(this);
        }

        private void OnDisable()
        {
            DOTween.Kill(this);
            // An empty bar always comes back at normal size.
            _hoverFactor = 1f;
        }

        private void OnEncounterEnd(EncounterEndEvent eventData)
        {
            if (_encounter == null || eventData.EncounterController != _encounter)
                return;
            // The encounter died under its bubbles: they all leave, but the bar itself must
            // not stop watching them, or the ones still leaving could never be pruned.
            SetBuffs(new List<BuffBehaviour>());
            // Set after the clear, since SetBuffs returns early once the bar has ended.
            _ended = true;
        }

        /// Converge the row on these buffs: bubbles of the same component instance are
        /// kept as they are, new instances of a stack-able get their own bubble, buffs
        /// that are gone turn off and their bubble fades out. Every bubble keeps its
        /// notch on the arc, which only changes size when the count does.
        public void SetBuffs(List<BuffBehaviour> buffs)
        {
            if (_ended)
                return;

            EnsureHost();

            // Close the gap first: bubbles whose buff just ended leave now, so the bubbles
            // joining them take the notches they vacate.
            for (int i = _bubbles.Count - 1; i >= 0; i--)
            {
                BuffBubble bubble = _bubbles[i];
                if (bubble == null)
                {
                    _bubbles.RemoveAt(i);
                    continue;
                }
                // Membership is by component instance, so two stacks of the same buff each keep
                // their own bubble.
                if (bubble.Buff == null || !buffs.Contains(bubble.Buff))
                {
                    _bubbles.RemoveAt(i);
                    _leaving.Add(bubble);
                    bubble.Leave(_fadeDuration);
                }
            }

            // Rebuilt in the order of the buff list, which decides each bubble's notch.
            var ordered = new List<BuffBubble>(buffs.Count);
            var arrived = new HashSet<BuffBubble>();
            foreach (BuffBehaviour buff in buffs)
            {
                BuffBubble bubble = _bubbles.Find(existing => existing.Buff == buff);
                if (bubble == null)
                {
                    if (_bubblePrefab == null)
                    {
                        Debug.LogWarning("[BuffBubbleBar] No bubble prefab: no bubbles are shown.", this);
                        // Stops at the first missing prefab rather than warning once per buff.
                        break;
                    }
                    bubble = Instantiate(_bubblePrefab, transform);
                    bubble.name = $"{_bubblePrefab.name} ({buff.name})";

                    // The bar owns the bubbles' scale: run the prefab's scale through the mesh.
                    float meshScale = _bubbleDiameter / bubble.NativeDiameter;
                    bubble.transform.localScale = Vector3.one * meshScale;
                    bubble.transform.localRotation = Quaternion.identity;
                    bubble.Bind(buff, _fadeDuration, OnBubbleGone);
                    arrived.Add(bubble);
                }
                ordered.Add(bubble);
            }

            _bubbles.Clear();
            _bubbles.AddRange(ordered);
            Layout(arrived);
            RefreshEnabled();

            // While it changes, the row must not wait for the next frame to be placed.
            if (enabled)
                PlaceRow();
        }

        private void OnBubbleGone(BuffBubble bubble)
        {
            _bubbles.Remove(bubble);
            _leaving.Remove(bubble);
            // A bubble can be destroyed after the bar itself, during teardown.
            if (this != null)
                RefreshEnabled();
        }

        private void RefreshEnabled()
        {
            _leaving.RemoveAll(bubble => bubble == null);
            // The bar stays enabled while any bubble fades out, so the row keeps following the
            // camera until the last one is gone.
            enabled = _bubbles.Count > 0 || _leaving.Count > 0;
        }

        /// Every bubble takes its notch on the arc: the ones that just arrived are placed
        /// there at once, the others slide to it.
        private void Layout(HashSet<BuffBubble> arrived)
        {
            int count = _bubbles.Count;
            // Centres the row: with 3 bubbles the indices sit at -1, 0 and 1.
            float center = (count - 1) * 0.5f;
            float step = _bubbleDiameter + _gap;

            for (int i = 0; i < count; i++)
            {
                Vector3 position;
                if (_arcRadius <= 0f)
                {
                    position = new Vector3((i - center) * step, 0f, 0f);
                }
                else
                {
                    // The step is an arc length, so dividing by the radius gives the angle in
                    // radians. Example: step 1.4 on radius 2 puts neighbours 0.7 rad apart.
                    float angle = (i - center) * step / _arcRadius;
                    // Cos − 1 drops the outer bubbles below the middle one, keeping the apex at
                    // the origin.
                    position = new Vector3(Mathf.Sin(angle) * _arcRadius, (Mathf.Cos(angle) - 1f) * _arcRadius, 0f);
                }
                _bubbles[i].MoveTo(position, _fadeDuration, instant: arrived.Contains(_bubbles[i]));
            }
        }

        private void LateUpdate()
        {
            PlaceRow();
        }

        private void PlaceRow()
        {
            if (_camera == null)
                _camera = Camera.main;
            if (_host == null || _camera == null)
                return;

            Transform cam = _camera.transform;

            // Aligned to the viewpoint like a card (CardGameplayVisual).
            transform.rotation = cam.rotation;

            float distance = Mathf.Max(Vector3.Distance(cam.position, _host.position), 0.01f);
            // Example: at twice the reference distance with compensation 0.5, the scale is 2^0.5 ≈
            // 1.41, so the row shrinks on screen but less than a world object would.
            float zoom = Mathf.Pow(distance / _referenceDistance, _zoomCompensation) * _hoverFactor;

            transform.position = _host.position + _worldOffset;

            // Divided by the host's scale: the bar keeps its authored size on screen whatever it is parented under.
            float hostScale = _host.lossyScale.x;
            // A host scale of near zero is treated as 1 so the division cannot blow up.
            transform.localScale = Vector3.one * (zoom / (Mathf.Abs(hostScale) > 0.0001f ? hostScale : 1f));
        }
    }
}
