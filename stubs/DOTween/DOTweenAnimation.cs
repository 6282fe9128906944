// Stand-in for DG.Tweening.DOTweenAnimation (DOTween Pro by Demigiant): a component that builds one move, scale or fade tween from its serialized settings.
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        /// <summary>
        /// Only four animation types exist here, while DOTween Pro's component also offers others,
        /// such as rotation, colour and punch animations.
        /// </summary>
        public enum AnimationType { Move, LocalMove, Scale, Fade }

        public AnimationType animationType = AnimationType.Move;
        public float duration = 1f;
        public float delay;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType = LoopType.Restart;
        public bool isRelative;
        public bool isFrom;
        public bool isIndependentUpdate;
        public bool autoGenerate = true;
        public bool autoPlay = true;
        public bool autoKill = true;
        public float endValueFloat;
        public Vector3 endValueV3;

        Tween m_Tween;

        void Awake()
        {
            if (autoGenerate) CreateTween(false, autoPlay);
        }

        void OnDestroy()
        {
            m_Tween?.DoKill(false);
            m_Tween = null;
        }

        public void CreateTween(bool regenerateIfExists = false, bool andPlay = true)
        {
            if (m_Tween != null && m_Tween.active)
            {
                if (!regenerateIfExists) return;
                m_Tween.DoKill(false);
            }
            m_Tween = Build();
            if (m_Tween == null) return;
            m_Tween.SetDelay(delay).SetEase(easeType).SetLoops(loops, loopType).SetUpdate(isIndependentUpdate);
            m_Tween.autoKill = autoKill;
            m_Tween.playing = andPlay;
        }

        Tween Build()
        {
            var t = transform;
            switch (animationType)
            {
                case AnimationType.Move:
                    if (t is RectTransform rt) return Vector(rt, () => rt.anchoredPosition3D, v => rt.anchoredPosition3D = v);
                    return Vector(t, () => t.position, v => t.position = v);
                case AnimationType.LocalMove:
                    return Vector(t, () => t.localPosition, v => t.localPosition = v);
                case AnimationType.Scale:
                    return Vector(t, () => t.localScale, v => t.localScale = v);
                case AnimationType.Fade:
                    var group = GetComponent<CanvasGroup>();
                    if (group != null) return Float(group, () => group.alpha, v => group.alpha = v);
                    var graphic = GetComponent<Graphic>();
                    if (graphic != null)
                    {
                        return Float(graphic, () => graphic.color.a, v =>
                        {
                            var c = graphic.color;
                            c.a = v;
                            graphic.color = c;
                        });
                    }
                    // Fade here works only on a CanvasGroup or a Graphic and builds no tween
                    // otherwise, while DOTween Pro can also fade a SpriteRenderer.
                    return null;
                default:
                    return null;
            }
        }

        // isRelative offsets the end value from the current one; isFrom jumps there now and tweens back.
        Tween Vector(Object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter)
        {
            Vector3 current = getter();
            Vector3 other = isRelative ? current + endValueV3 : endValueV3;
            if (isFrom) setter(other);
            return Shortcuts.Vector(target, getter, setter, isFrom ? current : other, duration, false);
        }

        Tween Float(Object target, DOGetter<float> getter, DOSetter<float> setter)
        {
            float current = getter();
            float other = isRelative ? current + endValueFloat : endValueFloat;
            if (isFrom) setter(other);
            return Shortcuts.Float(target, getter, setter, isFrom ? current : other, duration);
        }
    }
}
