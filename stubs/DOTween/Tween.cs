// Stand-in for DOTween's Tween, Tweener, TweenerCore, Sequence, eases and delegates (DOTween by Demigiant): tweens run on the stand-in's clock.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only six eases exist here, while DOTween has many more, such as InOutQuad and the Elastic
    /// and Bounce families. An easeCurve set on the tween overrides any of them.
    /// </summary>
    public enum Ease { Linear = 1, InOutSine = 4, InQuad = 5, OutQuad = 6, OutCubic = 9, OutBack = 27 }

    public enum LoopType { Restart = 0 }

    public enum RotateMode { Fast = 0 }

    public enum ScrambleMode { None = 0 }

    public abstract class Tween
    {
        internal object target;
        internal GameObject link;
        internal bool hasLink;
        internal float delay;
        internal int loops = 1;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve easeCurve;
        internal bool speedBased, unscaledTime, autoKill = true;
        internal TweenCallback onComplete, onKill;
        internal bool active = true, playing = true, sequenced, started, completed;
        internal float duration;
        float m_Waited, m_Position;
        int m_CompletedLoops;

        internal Tween() => TweenManager.Add(this);

        internal abstract void Startup();
        internal abstract bool Render(float loopPosition);
        internal virtual void Rewind() { }
        internal virtual void KillChildren() { }

        internal float FullDuration => delay + duration * Math.Max(1, loops);

        internal bool TargetDestroyed => target is UnityEngine.Object o && o == null;

        internal float Eased(float position)
        {
            float t = duration <= 0f ? 1f : Mathf.Clamp01(position / duration);
            if (easeCurve != null) return easeCurve.Evaluate(t);
            float u = 1f - t;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.InOutSine: return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
                case Ease.OutCubic: return 1f - u * u * u;
                case Ease.OutBack:
                    const float s = 1.70158f;
                    return 1f - (s + 1f) * u * u * u + s * u * u;
                default: return 1f - u * u;
            }
        }

        internal static void Call(TweenCallback callback)
        {
            if (callback != null) UnityStandIn.Messages.Guard(() => callback());
        }

        void Begin()
        {
            if (started) return;
            started = true;
            Startup();
        }

        bool Step(float position)
        {
            if (!Render(position))
            {
                Remove();
                return false;
            }
            return active;
        }

        // One frame of a top-level tween: delay, then the loop position, at most one wrap per frame.
        internal void Advance()
        {
            if ((hasLink && link == null) || TargetDestroyed)
            {
                Remove();
                return;
            }
            if (!playing) return;
            float dt = unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            if (m_Waited < delay)
            {
                m_Waited += dt;
                if (m_Waited < delay) return;
                dt = m_Waited - delay;
            }
            Begin();
            m_Position += dt;
            if (m_Position < duration)
            {
                Step(m_Position);
                return;
            }
            int passed = duration > 0f ? (int)Math.Min(m_Position / duration, 1e6) : 1;
            if (loops >= 0 && m_CompletedLoops + passed >= loops)
            {
                m_CompletedLoops = loops;
                if (Step(duration)) Finish();
                return;
            }
            if (!Step(duration)) return;
            m_CompletedLoops += passed;
            m_Position = duration > 0f ? Mathf.Clamp(m_Position - passed * duration, 0f, duration) : 0f;
            Rewind();
            Step(m_Position);
        }

        internal void CompleteNow()
        {
            if (!active || completed || sequenced) return;
            Begin();
            m_CompletedLoops = Math.Max(1, loops);
            if (Step(duration)) Finish();
        }

        void Finish()
        {
            completed = true;
            playing = false;
            Call(onComplete);
            if (autoKill) Remove();
        }

        internal void DoKill(bool complete)
        {
            if (!active || sequenced) return;
            if (complete) CompleteNow();
            Remove();
        }

        internal void Remove()
        {
            if (!active) return;
            active = false;
            playing = false;
            TweenManager.Remove(this);
            KillChildren();
            Call(onKill);
        }

        // The tween as a part of a Sequence, at its own local time (delay and loops included).
        internal bool GotoNested(float local)
        {
            if (local < delay) return true;
            Begin();
            float t = local - delay;
            int count = Math.Max(1, loops);
            if (duration <= 0f || t >= duration * count)
            {
                if (!Render(duration)) return false;
                if (!completed)
                {
                    completed = true;
                    Call(onComplete);
                }
                return true;
            }
            int index = (int)(t / duration);
            if (index > m_CompletedLoops)
            {
                if (!Render(duration)) return false;
                m_CompletedLoops = index;
                Rewind();
            }
            return Render(t - index * duration);
        }

        internal void RewindNested()
        {
            if (!started) return;
            completed = false;
            m_CompletedLoops = 0;
            Rewind();
            Render(0f);
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener() { }
    }

    public sealed class Sequence : Tween
    {
        sealed class Entry
        {
            public float time;
            public Tween tween;
            public TweenCallback callback;
            public bool done;
        }

        readonly List<Entry> m_Entries = new List<Entry>();
        float m_LastInsert;

        internal Sequence() => ease = Ease.Linear;

        internal void Insert(float time, Tween tween)
        {
            if (tween == null || !tween.active || tween.sequenced || tween == this) return;
            tween.sequenced = true;
            tween.speedBased = false;
            TweenManager.Remove(tween);
            m_Entries.Add(new Entry { time = time, tween = tween });
            m_LastInsert = time;
            duration = Math.Max(duration, time + tween.FullDuration);
        }

        internal void Append(Tween tween) => Insert(duration, tween);

        internal void Join(Tween tween)
        {
            float at = m_LastInsert;
            Insert(at, tween);
            m_LastInsert = at;
        }

        internal void AppendInterval(float interval)
        {
            m_LastInsert = duration;
            duration += Math.Max(0f, interval);
        }

        internal void AppendCallback(TweenCallback callback)
        {
            m_LastInsert = duration;
            m_Entries.Add(new Entry { time = duration, callback = callback });
        }

        internal override void Startup() { }

        internal override bool Render(float loopPosition)
        {
            float p = duration <= 0f ? 0f : Mathf.Clamp(Eased(loopPosition) * duration, 0f, duration);
            for (int i = 0; i < m_Entries.Count; i++)
            {
                var e = m_Entries[i];
                if (e.done || e.time > p) continue;
                if (e.tween == null)
                {
                    e.done = true;
                    Call(e.callback);
                    if (!active) return true;
                    continue;
                }
                if (!e.tween.GotoNested(p - e.time)) return false;
                if (p - e.time >= e.tween.FullDuration) e.done = true;
            }
            return true;
        }

        internal override void Rewind()
        {
            for (int i = m_Entries.Count - 1; i >= 0; i--)
            {
                m_Entries[i].tween?.RewindNested();
                m_Entries[i].done = false;
            }
        }

        internal override void KillChildren()
        {
            foreach (var e in m_Entries)
            {
                if (e.tween == null || !e.tween.active) continue;
                e.tween.active = false;
                e.tween.KillChildren();
                Call(e.tween.onKill);
            }
        }
    }

    // Advances every live top-level tween once per frame, after Update and coroutines.
    internal static class TweenManager
    {
        static readonly List<Tween> s_Active = new List<Tween>();

        static TweenManager() => UnityStandIn.PlayerLoop.PreLateUpdate += Update;

        internal static void Add(Tween tween) => s_Active.Add(tween);

        internal static void Remove(Tween tween) => s_Active.Remove(tween);

        static void Update()
        {
            foreach (var tween in s_Active.ToArray())
            {
                if (tween.active && !tween.sequenced) tween.Advance();
            }
        }

        internal static int ForTarget(object target, Action<Tween> action)
        {
            if (target == null) return 0;
            int count = 0;
            foreach (var tween in s_Active.ToArray())
            {
                if (tween.active && !tween.sequenced && ReferenceEquals(tween.target, target))
                {
                    action(tween);
                    count++;
                }
            }
            return count;
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        readonly DOGetter<T1> m_Getter;
        readonly DOSetter<T1> m_Setter;
        readonly T2 m_End;
        readonly Func<T1, T2, float, T1> m_Lerp;
        readonly Func<T1, T2, float> m_Distance;
        T1 m_Start;

        internal TweenerCore(object target, DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration,
            Func<T1, T2, float, T1> lerp, Func<T1, T2, float> distance)
        {
            this.target = target;
            m_Getter = getter;
            m_Setter = setter;
            m_End = endValue;
            m_Lerp = lerp;
            m_Distance = distance;
            this.duration = Math.Max(0f, duration);
        }

        internal override void Startup()
        {
            try { m_Start = m_Getter(); }
            catch (Exception e) { Debug.LogWarning("DOTween: a tween's getter failed: " + e.Message); }
            if (speedBased)
            {
                duration = duration > 0f && m_Distance != null ? m_Distance(m_Start, m_End) / duration : 0f;
            }
        }

        internal override bool Render(float loopPosition)
        {
            if (TargetDestroyed) return false;
            try
            {
                m_Setter(m_Lerp(m_Start, m_End, Eased(loopPosition)));
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: a tween's target or setter failed, the tween is killed: " + e.Message);
                return false;
            }
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>
    /// These option structs carry nothing here, while DOTween's hold per-tween settings such as
    /// snapping, axis constraints and scramble options. In this stub, those settings live in the
    /// shortcut closures or are dropped.
    /// </summary>
    public struct FloatOptions { }

    public struct VectorOptions { }

    public struct QuaternionOptions { }

    public struct StringOptions { }
}
