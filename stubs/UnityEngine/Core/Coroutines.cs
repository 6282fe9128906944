// Stand-in for Unity's coroutine scheduler and yield instructions (Unity engine): nested IEnumerators,
// WaitForSeconds(Realtime), AsyncOperation and StopCoroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal string Name;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal bool Done;
        internal Func<bool> Ready;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_Until;
        public WaitForSecondsRealtime(float time) => m_Until = Time.unscaledTime + time;
        public override bool keepWaiting => Time.unscaledTime < m_Until;
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
        }
    }
}

namespace UnityStandIn
{
    using UnityEngine;

    public static class Coroutines
    {
        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name)
        {
            var coroutine = new Coroutine { Owner = owner, Name = name };
            coroutine.Stack.Push(routine);
            s_Running.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void Stop(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                coroutine.Done = true;
            }
        }

        internal static void StopByName(MonoBehaviour owner, string name)
        {
            foreach (var c in s_Running.Where(c => ReferenceEquals(c.Owner, owner) && c.Name == name))
            {
                c.Done = true;
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in s_Running.Where(c => ReferenceEquals(c.Owner, owner)))
            {
                c.Done = true;
            }
        }

        internal static void ResumeFrame()
        {
            foreach (var coroutine in s_Running.ToList())
            {
                if (coroutine.Done || !coroutine.Owner || !coroutine.Owner.gameObject.activeInHierarchy)
                {
                    coroutine.Done = true;
                    continue;
                }
                if (coroutine.Ready())
                {
                    Advance(coroutine);
                }
            }
            s_Running.RemoveAll(c => c.Done);
        }

        static void Advance(Coroutine coroutine)
        {
            while (!coroutine.Done)
            {
                var top = coroutine.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    coroutine.Done = true;
                    return;
                }
                if (coroutine.Done)
                {
                    return;
                }
                if (!moved)
                {
                    coroutine.Stack.Pop();
                    if (coroutine.Stack.Count == 0)
                    {
                        coroutine.Done = true;
                        return;
                    }
                    continue;
                }
                var frame = Time.frameCount;
                switch (top.Current)
                {
                    case WaitForSeconds wait:
                        var until = Time.time + wait.Seconds;
                        coroutine.Ready = () => Time.time >= until;
                        return;
                    case Coroutine inner:
                        coroutine.Ready = () => inner.Done;
                        return;
                    case AsyncOperation operation:
                        coroutine.Ready = () => operation.isDone;
                        return;
                    case IEnumerator nested:
                        coroutine.Stack.Push(nested);
                        continue;
                    default:
                        // Any other yielded value, null included, resumes on a later frame; Unity
                        // resumes after WaitForEndOfFrame at the end of the current frame and
                        // after WaitForFixedUpdate following the next physics step.
                        coroutine.Ready = () => Time.frameCount > frame;
                        return;
                }
            }
        }
    }
}
