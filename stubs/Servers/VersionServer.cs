// Stand-in for the version server: a local HTTP listener on 127.0.0.1 that serves the two plain-text files the
// version check reads, latest.ver (the latest version) and latest.link (the download address), with the texts it
// is given; a file it was given no text for, and any other path or method, answers 404. It prints each request.
// The host starts it with the port from PROGRAM_VERSION_PORT.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace UnityStandIn
{
    public sealed class VersionServer : LocalServer
    {
        readonly Dictionary<string, string> m_Files = new Dictionary<string, string>();

        public VersionServer(int port, string latestVersion, string downloadLink)
        {
            Add("/latest.ver", latestVersion);
            Add("/latest.link", downloadLink);
            Listen(port);
        }

        void Add(string path, string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                m_Files[path] = text + "\n";
            }
        }

        protected override void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            if (request.HttpMethod == "GET" && m_Files.TryGetValue(request.Url.AbsolutePath, out var text))
            {
                var body = Encoding.UTF8.GetBytes(text);
                response.ContentType = "text/plain; charset=utf-8";
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            else
            {
                response.StatusCode = 404;
            }
            Console.WriteLine($"Version server: {request.HttpMethod} {request.Url.AbsolutePath} {response.StatusCode}");
        }
    }
}
