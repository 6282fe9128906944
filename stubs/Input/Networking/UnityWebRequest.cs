// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity engine): real HTTP requests made with HttpClient on a
// background task, honouring timeout, and completed back on the main thread so a coroutine can yield on them.
// A request built with the constructor sends its uploadHandler's bytes as the body and keeps no response body.
// UnityStandIn.WebRequests.InFlight counts the requests not yet completed, so the host can let real time pass
// while the network works, as frames do in the player.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityStandIn
{
    public static class WebRequests
    {
        public static int InFlight => UnityEngine.Networking.UnityWebRequest.InFlight;
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Unity's Result also has DataProcessingError, which no request here ever gets.
        /// </summary>
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        static int s_InFlight;

        internal static int InFlight => Volatile.Read(ref s_InFlight);

        readonly Uri m_Uri;
        readonly string m_Method;
        readonly List<KeyValuePair<string, string>> m_Headers = new List<KeyValuePair<string, string>>();
        readonly DownloadHandler m_DownloadHandler;
        UploadHandler m_UploadHandler;
        UnityWebRequestAsyncOperation m_Operation;
        CancellationTokenSource m_Cancel;
        volatile bool m_Disposed;

        UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler)
        {
            m_Uri = uri;
            m_Method = method;
            m_DownloadHandler = downloadHandler;
        }

        public UnityWebRequest(string url, string method)
            : this(ParseUri(url), method, null)
        {
        }

        public int timeout { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public ulong downloadedBytes { get; private set; }
        public DownloadHandler downloadHandler => m_DownloadHandler;

        public UploadHandler uploadHandler
        {
            get => m_UploadHandler;
            set
            {
                if (m_Operation != null)
                {
                    throw new InvalidOperationException("UnityWebRequest has already been sent; cannot modify the upload handler");
                }
                m_UploadHandler = value;
            }
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(ParseUri(uri), "GET", new DownloadHandler());
        }

        static Uri ParseUri(string uri)
        {
            if (!Uri.TryCreate(uri, UriKind.Absolute, out var parsed))
            {
                throw new ArgumentException("Cannot parse the URI '" + uri + "'", nameof(uri));
            }
            return parsed;
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Cannot set a request header with a null or empty name");
            }
            if (m_Operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent and its request headers cannot be altered");
            }
            m_Headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            m_Headers.Add(new KeyValuePair<string, string>(name, value ?? ""));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Disposed)
            {
                throw new ObjectDisposedException(nameof(UnityWebRequest));
            }
            if (m_Operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            }
            m_Operation = new UnityWebRequestAsyncOperation();
            var context = SynchronizationContext.Current ?? UnityStandIn.PlayerLoop.Context;
            m_Cancel = new CancellationTokenSource();
            if (timeout > 0)
            {
                m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            }
            var token = m_Cancel.Token;
            Interlocked.Increment(ref s_InFlight);
            Task.Run(() => Run(token)).ContinueWith(task =>
            {
                var outcome = task.IsCompletedSuccessfully ? task.Result : (Result.ConnectionError, 0L, (byte[])null);
                context.Post(_ => Finish(outcome), null);
            }, TaskScheduler.Default);
            return m_Operation;
        }

        async Task<(Result result, long code, byte[] body)> Run(CancellationToken token)
        {
            try
            {
                using (var message = new HttpRequestMessage(new HttpMethod(m_Method), m_Uri))
                {
                    if (m_UploadHandler != null)
                    {
                        // Unity labels an upload application/octet-stream unless a Content-Type header says otherwise.
                        message.Content = new ByteArrayContent(m_UploadHandler.Data ?? Array.Empty<byte>());
                        message.Content.Headers.TryAddWithoutValidation("Content-Type", "application/octet-stream");
                    }
                    foreach (var header in m_Headers)
                    {
                        // Content-Type, Content-Encoding and the like belong to the body's headers.
                        if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
                        {
                            message.Content.Headers.Remove(header.Key);
                            message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                    using (var response = await s_Client.SendAsync(message, HttpCompletionOption.ResponseContentRead, token).ConfigureAwait(false))
                    {
                        var body = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                        var code = (long)response.StatusCode;
                        return (code >= 400 ? Result.ProtocolError : Result.Success, code, body);
                    }
                }
            }
            catch (Exception)
            {
                // Refused connection, unknown host, timeout or abort: Unity reports all as a connection error.
                return (Result.ConnectionError, 0L, null);
            }
        }

        void Finish((Result result, long code, byte[] body) outcome)
        {
            result = outcome.result;
            responseCode = outcome.code;
            downloadedBytes = (ulong)(outcome.body?.Length ?? 0);
            if (m_DownloadHandler != null)
            {
                m_DownloadHandler.Data = outcome.body;
            }
            m_Cancel?.Dispose();
            m_Cancel = null;
            Interlocked.Decrement(ref s_InFlight);
            m_Operation.Complete();
        }

        public void Dispose()
        {
            if (m_Disposed)
            {
                return;
            }
            m_Disposed = true;
            if (m_Operation != null && !m_Operation.isDone)
            {
                m_Cancel?.Cancel();
            }
        }
    }

    public class DownloadHandler
    {
        internal byte[] Data;

        internal DownloadHandler() { }

        public string text => Data == null ? "" : Encoding.UTF8.GetString(Data);
    }

    public class UploadHandler
    {
        internal readonly byte[] Data;

        internal UploadHandler(byte[] data) => Data = data;
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) : base(data == null ? null : (byte[])data.Clone()) { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation() { }
    }
}
