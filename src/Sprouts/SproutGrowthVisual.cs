using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Sprouts
{
    /// <summary>
    /// Grows a sprout's visual with its stage and animates the events around it. Stage
    /// models may be authored into the visual under sibling game objects named
    /// "Stage_{n}" - one visible at a time - and where present they replace the gentle
    /// scale-up, which still bridges any stage without a model. Spent plants shrink to
    /// show they still occupy the room but can no longer act.
    /// </summary>
    public class SproutGrowthVisual : MonoBehaviour
    {
        [SerializeField] private Transform _growTarget;
        [SerializeField] private string _stageModelPrefix = "Stage_";
        [SerializeField] private float _scaleAtStageZero = 0.4f;
        [SerializeField] private float _scaleAtMaxStage = 1f;
        [SerializeField] private float _overgrowthScale = 1.1f;
        [SerializeField] private float _growSeconds = 0.6f;
        [SerializeField] private Ease _growEase = Ease.OutBack;
        [Header("Spent")]
        [SerializeField, Range(0.05f, 1f)] private float _spentScale = 0.65f;
        [SerializeField] private float _shrinkSeconds = 0.4f;
        [SerializeField] private Ease _shrinkEase = Ease.InOutSine;
        [SerializeField] private Material _spentMaterial;
        [Header("Bounce")]
        [SerializeField] private Vector3 _bounceScaleStrength = new Vector3(0.2f, 0.2f, 0.2f);
        [SerializeField] private float _bounceScaleDuration = 0.35f;
        [SerializeField] private int _bounceScaleVibrato = 8;
        [SerializeField] private float _bounceScaleElasticity = 1f;
        [SerializeField] private float _bounceHopStrength = 0.15f;
        [SerializeField] private float _bounceHopDuration = 0.35f;
        [SerializeField] private int _bounceHopVibrato = 6;
        [SerializeField] private float _bounceHopElasticity = 0.8f;

        public string StageModelPrefix => _stageModelPrefix;

        private Tween _tween;
        private Sequence _bounce;
        private Vector3 _baseScale = Vector3.one;
        private readonly List<(int Model, GameObject Object)> _stageModels = new List<(int, GameObject)>();

        // The bounce punches the target's scale and hop position; these hold the values a
        // killed bounce restores.
        private Vector3 _restScale;
        private Vector3 _restPosition;
        private Transform _target;
        private bool _highlightSuppressed;
        private bool _spentLookApplied;
        private bool _spentLookPending;
        private bool _stageModelShown;

        private bool TryGetTarget(out Transform target)
        {
            if (_target == null)
            {
                // An explicit grow target wins over the entity's renderer object.
                if (_growTarget != null) _target = _growTarget;
                else if (TryGetComponent<GameEntities.GameEntity>(out var entity) && entity.RendererObject != null)
                    _target = entity.RendererObject.transform;

                if (_target != null)
                {
                    // Scales are captured once, the first time a target resolves, so they must be
                    // read before any tween changes localScale.
                    _baseScale = _target.localScale;
                    CollectStageModels(_target);
                }
            }
            target = _target;
            return _target != null;
        }

        private void CollectStageModels(Transform root)
        {
            _stageModels.Clear();
            foreach (var (model, t) in EnumerateStageModels(root, _stageModelPrefix))
                _stageModels.Add((model, t.gameObject));
            // Sorting by stage number lets SizeFor take the last entry as the highest authored
            // stage.
            _stageModels.Sort((a, b) => a.Model.CompareTo(b.Model));
        }

        /// <summary>
        /// Every descendant of <paramref name="root"/> named "{prefix}{n}" for a
        /// non-negative integer n, paired with that n. The root itself never counts, so a
        /// root named like a stage model still falls through to scale-only growth.
        /// </summary>
        public static IEnumerable<(int Model, Transform Transform)> EnumerateStageModels(Transform root, string prefix)
        {
            if (root == null || string.IsNullOrEmpty(prefix)) yield break;
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
            {
                // GetComponentsInChildren includes the root itself, so it is skipped explicitly.
                if (t == root) continue;
                var n = t.name;
                if (n.StartsWith(prefix) && int.TryParse(n.Substring(prefix.Length), out int stage) && stage >= 0)
                    yield return (stage, t);
            }
        }

        /// <summary>
        /// The authored model a stage renders with: the highest-named model at or below
        /// the stage, so sprouts grown past their last authored rung keep their full-grown
        /// look, and the lowest-named model below the first rung, so sprouts still below
        /// it keep one. Null when <paramref name="root"/> carries no stage models at all.
        /// </summary>
        public static Transform FindStageModel(Transform root, string prefix, int stage)
        {
            Transform match = null;
            Transform lowest = null;
            int matchStage = int.MinValue;
            int lowestStage = int.MaxValue;
            foreach (var (model, t) in EnumerateStageModels(root, prefix))
            {
                // For example, with models 0, 2 and 5, stage 3 picks 2 and stage 7 picks 5.
                if (model <= stage && model > matchStage)
                {
                    match = t;
                    matchStage = model;
                }
                if (model < lowestStage)
                {
                    lowest = t;
                    lowestStage = model;
                }
            }
            // With models starting at 2, stage 0 falls back to model 2.
            return match != null ? match : lowest;
        }

        public float ScaleAt(int stage, int maxStage)
        {
            // A maxStage of zero or below counts as fully grown; the ratio is clamped, so
            // overgrown stages give _scaleAtMaxStage.
            float t = maxStage <= 0 ? 1f : Mathf.Clamp01((float)stage / maxStage);
            return Mathf.Lerp(_scaleAtStageZero, _scaleAtMaxStage, t);
        }

        /// <summary>
        /// The stage-based model scale with the over-grow bump: unscaled up to the last
        /// authored stage model, then a linear rise to <see cref="_overgrowthScale"/> at
        /// maxStage. Without authored models the plain stage scale applies.
        /// </summary>
        public float StageScale(int stage, int maxStage, int lastModelStage)
        {
            if (lastModelStage < 0)
                return ScaleAt(stage, maxStage);
            // Without room above the last model, for example maxStage 3 and lastModelStage 5,
            // nothing can overgrow, which also avoids dividing by zero.
            if (stage <= lastModelStage || maxStage <= lastModelStage)
                return 1f;
            // For example, lastModelStage 2 and maxStage 6 at stage 4 gives t = 0.5, so the scale
            // is about 1.05 with the default 1.1.
            float t = Mathf.Clamp01((float)(stage - lastModelStage) / (maxStage - lastModelStage));
            return Mathf.Lerp(1f, _overgrowthScale, t);
        }

        private Vector3 SizeFor(int stage, int maxStage, bool spent)
        {
            // Relies on the list being sorted by stage number.
            int lastModelStage = _stageModels.Count > 0 ? _stageModels[_stageModels.Count - 1].Model : -1;
            float scale = StageScale(stage, maxStage, lastModelStage);
            if (spent) scale *= _spentScale;
            return _baseScale * scale;
        }

        public void SetStage(int stage, int maxStage, bool animate, bool spent = false)
        {
            if (!TryGetTarget(out var target)) return;

            if (spent)
            {
                SuppressHighlight();
                // While PlaySpent's hop is running the swap is deferred to its callback, so the
                // material does not change mid-bounce.
                if (!_spentLookPending) ApplySpentLook(); // otherwise the swap waits for the hop to finish
            }

            // Handing the visual over to an authored stage model supersedes any running
            // scale tween, so the ordinary SetStage is safe to restore mid-bounce.
            bool modelChanged = _stageModels.Count > 0 && ShowStageModel(stage);

            var size = SizeFor(stage, maxStage, spent);
            // An inactive object cannot run tweens, so the size is set immediately instead.
            if (!animate || !isActiveAndEnabled)
            {
                KillBounce();
                KillTween();
                target.localScale = size;
            }
            else if (modelChanged)
            {
                KillTween();
                // During a running bounce the new size becomes its rest scale, which KillBounce
                // restores.
                if (_bounce == null) target.localScale = size;
                else _restScale = size;
                Bounce();
            }
            else if ((_bounce != null ? _restScale : target.localScale) != size)
            {
                KillBounce();
                KillTween();
                _tween = target.DOScale(size, _growSeconds).SetEase(_growEase);
            }
        }

        public void PlayActed(int stage, int maxStage)
        {
            if (!TryGetTarget(out var target)) return;

            if (_stageModels.Count > 0) ShowStageModel(stage);
            KillBounce();
            KillTween();
            // The scale is set before Bounce so the bounce records this as its rest scale.
            target.localScale = SizeFor(stage, maxStage, false);
            Bounce();
        }

        public void PlaySpent(int stage, int maxStage)
        {
            if (!TryGetTarget(out var target)) return;

            SuppressHighlight();
            if (_stageModels.Count > 0) ShowStageModel(stage);

            Vector3 spentScale = SizeFor(stage, maxStage, true);
            KillBounce();
            KillTween();

            if (!isActiveAndEnabled)
            {
                target.localScale = spentScale;
                ApplySpentLook();
                return;
            }

            // Back to full size and play the acted bounce, then hand over to the spent
            // look and shrink to the smaller size.
            target.localScale = SizeFor(stage, maxStage, false);
            // The rest scale is the spent size, so a bounce killed partway still leaves the plant
            // shrunk.
            _restScale = spentScale;
            _restPosition = target.localPosition;
            _spentLookPending = true;

            _bounce = DOTween.Sequence()
                .Join(target.DOPunchScale(_bounceScaleStrength, _bounceScaleDuration, _bounceScaleVibrato, _bounceScaleElasticity))
                .Join(target.DOPunchPosition(new Vector3(0f, _bounceHopStrength, 0f), _bounceHopDuration, _bounceHopVibrato, _bounceHopElasticity, false))
                .AppendCallback(ApplySpentLook)
                .Append(target.DOScale(spentScale, _shrinkSeconds).SetEase(_shrinkEase))
                .OnKill(() => _bounce = null);
        }

        /// <summary>
        /// Swaps the spent material over every renderer except particle renderers. Runs
        /// once: subsequent calls are no-ops.
        /// </summary>
        private void ApplySpentLook()
        {
            // The flag is cleared first so a deferred swap cannot stay pending after a kill.
            _spentLookPending = false;
            if (_spentLookApplied || _spentMaterial == null || !TryGetTarget(out var target)) return;
            _spentLookApplied = true;
            foreach (var r in target.GetComponentsInChildren<Renderer>(true))
            {
                // Particle renderers keep their own materials.
                if (r is ParticleSystemRenderer) continue;
                var mats = r.sharedMaterials;
                // Every slot is replaced, so a multi-material mesh turns fully spent.
                for (int i = 0; i < mats.Length; i++) mats[i] = _spentMaterial;
                r.sharedMaterials = mats;
            }
        }

        /// <summary>
        /// Keeps exactly one authored stage model visible - the highest at or below the
        /// stage, so sprouts grown past their last model keep it - and hides the rest.
        /// Returns whether the chosen model was switched on by this call; the first call
        /// never counts as a change.
        /// </summary>
        private bool ShowStageModel(int stage)
        {
            int visible = 0;
            for (int i = 0; i < _stageModels.Count; i++)
                if (_stageModels[i].Model <= stage) visible = i;

            // Two passes so the model appearing is known before anything switches on.
            bool appeared = false;
            for (int i = 0; i < _stageModels.Count; i++)
            {
                var go = _stageModels[i].Object;
                // Entries whose objects were destroyed are skipped.
                if (go == null) continue;
                if (i == visible && !go.activeSelf) appeared = true;
            }

            for (int i = 0; i < _stageModels.Count; i++)
            {
                var go = _stageModels[i].Object;
                if (go == null) continue;
                bool active = i == visible;
                if (go.activeSelf != active) go.SetActive(active);
            }

            // The first call only sets up the initial model, so it reports no change.
            bool modelAppeared = appeared && _stageModelShown;
            _stageModelShown = true;
            return modelAppeared;
        }

        private void Bounce()
        {
            // A disabled object gets no bounce, and its scale stays as set.
            if (!isActiveAndEnabled || !TryGetTarget(out var target)) return;
            KillBounce();
            // Captured now so KillBounce can undo the punch offsets.
            _restScale = target.localScale;
            _restPosition = target.localPosition;
            _bounce = DOTween.Sequence()
                .Join(target.DOPunchScale(_bounceScaleStrength, _bounceScaleDuration, _bounceScaleVibrato, _bounceScaleElasticity))
                .Join(target.DOPunchPosition(new Vector3(0f, _bounceHopStrength, 0f), _bounceHopDuration, _bounceHopVibrato, _bounceHopElasticity, false))
                .OnKill(() => _bounce = null);
        }

        /// <summary>
        /// Spent sprouts can no longer act, so their highlight glows are suppressed and
        /// their hover outlines switched off. Runs once.
        /// </summary>
        private void SuppressHighlight()
        {
            if (_highlightSuppressed) return;
            _highlightSuppressed = true;
            foreach (var glow in GetComponentsInChildren<Visual.ActionVisualControllers.GenericHighlightVisualController>(true))
                glow.SetSuppressed(true);
            foreach (var outline in GetComponentsInChildren<HighlightPlus.HighlightEffect>(true))
                outline.highlighted = false;
        }

        private void KillBounce()
        {
            if (_bounce == null) return;
            _bounce.Kill();
            _bounce = null;
            // Rest values are restored only if a target exists; the punch tweens leave offsets
            // otherwise.
            if (_target != null)
            {
                _target.localScale = _restScale;
                _target.localPosition = _restPosition;
            }
            // A spent bounce killed mid-hop (disable, destroy) must still spend: the
            // material swap has to land somewhere.
            if (_spentLookPending) ApplySpentLook();
        }

        private void KillTween()
        {
            // IsActive guards against killing a tween DOTween has already recycled.
            if (_tween != null && _tween.IsActive()) _tween.Kill();
            _tween = null;
        }

        private void OnDisable()
        {
            // Killing on disable restores the rest pose and lands any pending spent look.
            KillTween();
            KillBounce();
        }

        private void OnDestroy()
        {
            KillTween();
            KillBounce();
        }
    }
}
