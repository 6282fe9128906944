// Stand-in for DOTween's ShortcutExtensions, DOTweenModuleUI and DOTween Pro's ShortcutExtensionsTMPText (DOTween by Demigiant): tweens on Unity properties.
using System;
using System.Text;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;

namespace DG.Tweening
{
    // Builders shared by the shortcuts, DOTween.To and DOTweenAnimation.
    internal static class Shortcuts
    {
        internal static TweenerCore<float, float, FloatOptions> Float(object target, DOGetter<float> getter, DOSetter<float> setter, float end, float duration) =>
            new TweenerCore<float, float, FloatOptions>(target, getter, setter, end, duration,
                (s, e, k) => s + (e - s) * k, (s, e) => Math.Abs(e - s));

        internal static Vector3 Snap(Vector3 v, bool snapping) =>
            snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;

        internal static TweenerCore<Vector3, Vector3, VectorOptions> Vector(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 end, float duration, bool snapping) =>
            new TweenerCore<Vector3, Vector3, VectorOptions>(target, getter, setter, end, duration,
                (s, e, k) => Snap(s + (e - s) * k, snapping), (s, e) => (e - s).magnitude);

        // Only Y moves; the other axes keep whatever value they have when each frame is written.
        internal static TweenerCore<Vector3, Vector3, VectorOptions> VectorY(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, float endY, float duration, bool snapping) =>
            new TweenerCore<Vector3, Vector3, VectorOptions>(target, getter, setter, new Vector3(0f, endY, 0f), duration,
                (s, e, k) =>
                {
                    var v = getter();
                    v.y = s.y + (e.y - s.y) * k;
                    if (snapping) v.y = Mathf.Round(v.y);
                    return v;
                },
                (s, e) => Math.Abs(e.y - s.y));

        // A decaying oscillation around the start value that is back at the start when the tween ends.
        internal static Tweener Punch(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 punch, float duration, int vibrato, float elasticity, bool snapping) =>
            new TweenerCore<Vector3, Vector3, VectorOptions>(target, getter, setter, punch, duration,
                (s, p, k) =>
                {
                    if (k <= 0f || k >= 1f) return s;
                    float wave = MathF.Sin(k * Math.Max(1, vibrato) * MathF.PI) * (1f - k);
                    if (wave < 0f) wave *= Mathf.Clamp01(elasticity);
                    return Snap(s + p * wave, snapping);
                },
                (s, p) => p.magnitude);

        // The first share of the end text's visible characters, followed by what is left of the start text.
        internal static string Reveal(string start, string end, float k, bool richText)
        {
            start ??= "";
            if (k >= 1f) return end;
            if (k <= 0f) return start;
            int visible = VisibleLength(end, richText);
            int n = (int)(visible * k);
            var sb = new StringBuilder();
            int count = 0;
            for (int i = 0; i < end.Length; i++)
            {
                int close = richText && end[i] == '<' ? end.IndexOf('>', i) : -1;
                if (close > i)
                {
                    sb.Append(end, i, close - i + 1);
                    i = close;
                    continue;
                }
                if (count >= n) break;
                sb.Append(end[i]);
                count++;
            }
            if (start.Length > n) sb.Append(start, n, start.Length - n);
            return sb.ToString();
        }

        internal static int VisibleLength(string text, bool richText)
        {
            int count = 0;
            for (int i = 0; i < text.Length; i++)
            {
                int close = richText && text[i] == '<' ? text.IndexOf('>', i) : -1;
                if (close > i) i = close;
                else count++;
            }
            return count;
        }
    }

    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Shortcuts.Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Shortcuts.VectorY(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Shortcuts.VectorY(target, () => target.position, v => target.position = v, endValue, duration, snapping);

        /// <summary>
        /// The mode argument is ignored here and RotateMode has only Fast, while DOTween also
        /// offers FastBeyond360, WorldAxisAdd and LocalAxisAdd. The rotation always slerps the
        /// local rotation toward the Euler end value by the shortest path.
        /// </summary>
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            new TweenerCore<Quaternion, Vector3, QuaternionOptions>(target, () => target.localRotation, v => target.localRotation = v, endValue, duration,
                (s, e, k) => Quaternion.SlerpUnclamped(s, Quaternion.Euler(e), k), (s, e) => Quaternion.Angle(s, Quaternion.Euler(e)));

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
            Shortcuts.Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration, false);

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false) =>
            Shortcuts.Punch(target, () => target.localPosition, v => target.localPosition = v, punch, duration, vibrato, elasticity, snapping);

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            Shortcuts.Punch(target, () => target.localScale, v => target.localScale = v, punch, duration, vibrato, elasticity, false);

        public static int DOKill(this Component target, bool complete = false) =>
            TweenManager.ForTarget(target, t => t.DoKill(complete));

        /// <summary>
        /// withCallbacks is ignored here. CompleteNow always fires the tween's onComplete, and for
        /// a Sequence its inner callbacks fire as the end position is rendered. In DOTween, this
        /// flag decides whether a Sequence's inner callbacks fire.
        /// </summary>
        public static int DOComplete(this Component target, bool withCallbacks = false) =>
            TweenManager.ForTarget(target, t => t.CompleteNow());
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration) =>
            Shortcuts.Float(target, () => target.alpha, v => target.alpha = v, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOAnchorPos3D(this RectTransform target, Vector3 endValue, float duration, bool snapping = false) =>
            Shortcuts.Vector(target, () => target.anchoredPosition3D, v => target.anchoredPosition3D = v, endValue, duration, snapping);
    }

    public static class ShortcutExtensionsTMPText
    {
        /// <summary>
        /// scrambleMode and scrambleChars are ignored here and ScrambleMode has only None, so the
        /// text is only revealed and never scrambled, while DOTween can fill the unrevealed part
        /// with scrambled characters.
        /// </summary>
        public static TweenerCore<string, string, StringOptions> DOText(this TMP_Text target, string endValue, float duration, bool richTextEnabled = true,
            ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            endValue ??= "";
            return new TweenerCore<string, string, StringOptions>(target, () => target.text, v => target.text = v, endValue, duration,
                (s, e, k) => Shortcuts.Reveal(s, e, k, richTextEnabled), (s, e) => Shortcuts.VisibleLength(e, richTextEnabled));
        }
    }
}
