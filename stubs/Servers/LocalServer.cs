// Stand-in part shared by the local servers that replace the outside ones: an HTTP listener on 127.0.0.1 that
// answers one request at a time (a failed answer is a 500) until it is disposed.
using System;
using System.Net;
using System.Threading.Tasks;

namespace UnityStandIn
{
    public abstract class LocalServer : IDisposable
    {
        readonly HttpListener m_Listener = new HttpListener();
        Task m_Loop;

        protected void Listen(int port)
        {
            m_Listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            m_Listener.Start();
            m_Loop = Task.Run(Serve);
        }

        // Sets the response's status, and its body if any; the response is closed after it.
        protected abstract void Answer(HttpListenerContext context);

        async Task Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await m_Listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    try
                    {
                        Answer(context);
                    }
                    catch (Exception)
                    {
                        context.Response.StatusCode = 500;
                    }
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // The client went away.
                }
            }
        }

        public void Dispose()
        {
            if (!m_Listener.IsListening)
            {
                return;
            }
            m_Listener.Stop();
            m_Listener.Close();
            m_Loop.Wait(TimeSpan.FromSeconds(5));
        }
    }
}
