// Stand-in for DOTween's DOTween, TweenSettingsExtensions and TweenExtensions (DOTween by Demigiant): creating, configuring and killing tweens.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static DG.Tweening.Sequence Sequence() => new DG.Tweening.Sequence();

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Shortcuts.Float(null, getter, setter, endValue, duration);

        /// <summary>
        /// Only tweens whose target is this exact object are killed here, while DOTween also
        /// matches tweens by their id.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false) =>
            TweenManager.ForTarget(targetOrId, t => t.DoKill(complete));
    }

    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t) => t != null && t.active;

        public static void Kill(this Tween t, bool complete = false) => t?.DoKill(complete);
    }

    public static class TweenSettingsExtensions
    {
        static bool Usable(Tween t) => t != null && t.active;

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (Usable(t)) t.delay = Math.Max(0f, delay);
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (Usable(t))
            {
                t.ease = ease;
                t.easeCurve = null;
            }
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            if (Usable(t)) t.easeCurve = animCurve;
            return t;
        }

        /// <summary>
        /// The loopType argument is ignored here and only Restart exists, while DOTween also offers
        /// Yoyo and Incremental loops.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (Usable(t) && !t.sequenced) t.loops = loops < 0 ? -1 : Math.Max(1, loops);
            return t;
        }

        public static T SetSpeedBased<T>(this T t, bool isSpeedBased) where T : Tween
        {
            if (Usable(t) && !t.started && !t.sequenced && !(t is Sequence)) t.speedBased = isSpeedBased;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (Usable(t)) t.unscaledTime = isIndependentUpdate;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (Usable(t)) t.target = target;
            return t;
        }

        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
        {
            if (Usable(t) && !ReferenceEquals(gameObject, null))
            {
                t.link = gameObject;
                t.hasLink = true;
            }
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Usable(t)) t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Usable(t)) t.onKill = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (Usable(s)) s.Append(t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            if (Usable(s)) s.Join(t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (Usable(s)) s.AppendInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (Usable(s) && callback != null) s.AppendCallback(callback);
            return s;
        }
    }
}
