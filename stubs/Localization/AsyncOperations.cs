// Stand-in for UnityEngine.ResourceManagement.AsyncOperations and UnityEngine.AddressableAssets.Addressables
// (Unity Addressables package): operation handles that finish on the stand-in's frame clock.
using System;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityStandIn;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    public struct AsyncOperationHandle<TObject>
    {
        readonly ResourceOperation<TObject> m_Operation;

        internal AsyncOperationHandle(ResourceOperation<TObject> operation)
        {
            m_Operation = operation;
        }

        ResourceOperation<TObject> Op => m_Operation ?? throw new InvalidOperationException("Attempting to use an invalid operation handle");

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => Op.AddCompleted(value);
            remove => Op.RemoveCompleted(value);
        }

        public bool IsDone => Op.Status != AsyncOperationStatus.None;
        public bool IsValid() => m_Operation != null;
        public Exception OperationException => Op.Exception;
        public float PercentComplete => Op.PercentComplete;
        public AsyncOperationStatus Status => Op.Status;
        public Task<TObject> Task => Op.Source.Task;

        public TObject WaitForCompletion()
        {
            Op.Complete();
            return Op.Result;
        }
    }

    // Counts `frames` EarlyUpdates (only those where `ready` holds), then runs `work`; an exception from it fails the
    // operation. WaitForCompletion runs it at once. The Task gets the result either way, as Addressables' does.
    internal sealed class ResourceOperation<T>
    {
        readonly Func<T> m_Work;
        readonly Func<bool> m_Ready;
        readonly int m_Frames;
        int m_Elapsed;
        Action<AsyncOperationHandle<T>> m_Completed;

        public AsyncOperationStatus Status { get; private set; }
        public T Result { get; private set; }
        public Exception Exception { get; private set; }
        public TaskCompletionSource<T> Source { get; } = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        public ResourceOperation(int frames, Func<T> work, Func<bool> ready = null)
        {
            m_Frames = frames;
            m_Work = work;
            m_Ready = ready;
            if (frames <= 0)
            {
                Complete();
            }
            else
            {
                PlayerLoop.EarlyUpdate += Tick;
            }
        }

        public AsyncOperationHandle<T> Handle => new AsyncOperationHandle<T>(this);

        public float PercentComplete => Status != AsyncOperationStatus.None ? 1f : (float)m_Elapsed / m_Frames;

        void Tick()
        {
            if ((m_Ready == null || m_Ready()) && ++m_Elapsed >= m_Frames)
            {
                Complete();
            }
        }

        public void Complete()
        {
            if (Status != AsyncOperationStatus.None)
            {
                return;
            }
            PlayerLoop.EarlyUpdate -= Tick;
            try
            {
                Result = m_Work();
                Status = AsyncOperationStatus.Succeeded;
            }
            catch (Exception e)
            {
                Exception = e;
                Status = AsyncOperationStatus.Failed;
            }
            Source.TrySetResult(Result);
            var completed = m_Completed;
            m_Completed = null;
            if (completed != null)
            {
                foreach (Action<AsyncOperationHandle<T>> callback in completed.GetInvocationList())
                {
                    Messages.Guard(() => callback(Handle));
                }
            }
        }

        public void AddCompleted(Action<AsyncOperationHandle<T>> callback)
        {
            if (Status != AsyncOperationStatus.None)
            {
                Messages.Guard(() => callback?.Invoke(Handle));
            }
            else
            {
                m_Completed += callback;
            }
        }

        public void RemoveCompleted(Action<AsyncOperationHandle<T>> callback) => m_Completed -= callback;
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static ResourceOperation<object> s_Initialize;

        // Nothing to load in the stand-in: the first call finishes on the next frame, later calls return the same handle.
        public static AsyncOperationHandle<object> InitializeAsync() =>
            (s_Initialize ??= new ResourceOperation<object>(1, () => null)).Handle;
    }
}
