// Stand-in for the Unity engine (UnityEngine.WWW, UnityEngine.Networking): real requests on a background thread (http(s) via HttpClient, file:// and paths from disk).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    /// <summary>The outcome of one request.</summary>
    internal sealed class WebResult
    {
        public byte[] bytes = new byte[0];
        public string error;
        public bool networkError;
    }

    internal static class WebFetch
    {
        static readonly List<Task> running = new List<Task>();

        /// <summary>Runs the request on a background task; onDone gets the result there.</summary>
        public static void Start(string url, Action<WebResult> onDone)
        {
            Task task = Task.Run(() => onDone(Fetch(url)));
            lock (running)
            {
                running.RemoveAll(t => t.IsCompleted);
                running.Add(task);
            }
        }

        internal static bool WaitAll(float maxSeconds)
        {
            Task[] tasks;
            lock (running) tasks = running.ToArray();
            return Task.WaitAll(tasks, TimeSpan.FromSeconds(maxSeconds));
        }

        static WebResult Fetch(string url)
        {
            WebResult r = new WebResult();
            try
            {
                if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    // The proxy is read at each request, so a host that sets http_proxy later is honoured.
                    string proxy = Environment.GetEnvironmentVariable("http_proxy");
                    if (string.IsNullOrEmpty(proxy)) proxy = Environment.GetEnvironmentVariable("HTTP_PROXY");
                    HttpClientHandler handler = new HttpClientHandler();
                    if (!string.IsNullOrEmpty(proxy))
                    {
                        handler.Proxy = new WebProxy(proxy);
                        handler.UseProxy = true;
                    }
                    else
                    {
                        handler.UseProxy = false;
                    }
                    using (HttpClient client = new HttpClient(handler))
                    using (HttpResponseMessage response = client.GetAsync(url).GetAwaiter().GetResult())
                    {
                        r.bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                        if (!response.IsSuccessStatusCode)
                        {
                            r.error = (int)response.StatusCode + " " + response.ReasonPhrase;
                        }
                    }
                }
                else
                {
                    r.bytes = File.ReadAllBytes(LocalPath(url));
                }
            }
            catch (Exception e)
            {
                if (e is AggregateException && e.InnerException != null) e = e.InnerException;
                r.bytes = new byte[0];
                r.error = e.Message;
                r.networkError = true;
            }
            return r;
        }

        /// <summary>"file:///C:/x" gives "C:/x", "file:///home/x" and "file:////home/x" give "/home/x"; other text is a path.</summary>
        static string LocalPath(string url)
        {
            if (!url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) return url;
            string path = url.Substring("file://".Length);
            if (path.Length >= 3 && path[0] == '/' && path[2] == ':') return path.Substring(1);
            while (path.StartsWith("//")) path = path.Substring(1);
            return path;
        }

        internal static string Text(byte[] bytes)
        {
            using (StreamReader reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true))
            {
                return reader.ReadToEnd();
            }
        }
    }

    /// <summary>Starts the request at once; coroutines that yield it wait until isDone.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string requestUrl;
        volatile WebResult result;
        Texture2D tex;

        public WWW(string url)
        {
            if (url == null) throw new ArgumentNullException("url"); // as Unity: no request without an address
            requestUrl = url;
            WebFetch.Start(url, r => result = r);
        }

        public bool isDone { get { return result != null; } }

        public override bool keepWaiting { get { return result == null; } }

        /// <summary>Null on success; "404 Not Found" style on an HTTP error status; the failure's message otherwise.</summary>
        public string error { get { WebResult r = result; return r != null ? r.error : null; } }

        /// <summary>The data received; empty until done and on error.</summary>
        public byte[] bytes
        {
            get
            {
                WebResult r = result;
                return r != null && r.error == null ? r.bytes : new byte[0];
            }
        }

        /// <summary>The data as UTF-8 text; "" until done and on error.</summary>
        public string text { get { return WebFetch.Text(bytes); } }

        /// <summary>A texture of the PNG/JPEG data; an 8x8 placeholder when the data is no image (an error gives none); null until done.</summary>
        public Texture2D texture
        {
            get
            {
                WebResult r = result;
                if (r == null) return null;
                if (tex == null)
                {
                    tex = new Texture2D(8, 8);
                    tex.LoadImage(r.bytes ?? new byte[0]);
                }
                return tex;
            }
        }

        /// <summary>A clip named after the file in the URL, its length from the WAV or Ogg Vorbis header (0 when unreadable);
        /// null until done and on error.</summary>
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            WebResult r = result;
            if (r == null || r.error != null) return null;
            string path = requestUrl;
            int q = path.IndexOfAny(new[] { '?', '#' });
            if (q >= 0) path = path.Substring(0, q);
            return new AudioClip(Path.GetFileNameWithoutExtension(path), AudioClip.LengthOf(r.bytes));
        }

        public void Dispose() { }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] received;

        /// <summary>The body received (also on an HTTP error status); null until done.</summary>
        public byte[] data { get { return received; } }

        public string text { get { return received != null ? WebFetch.Text(received) : null; } }

        public void Dispose() { }
    }

    internal sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal volatile bool finished;

        public override bool isDone { get { return finished; } }
        public override float progress { get { return finished ? 1f : 0f; } }
    }

    /// <summary>The request starts at Send; the operation it returns is done when the answer (or failure) is in.</summary>
    public class UnityWebRequest : IDisposable
    {
        readonly string requestUrl;
        readonly DownloadHandler handler = new DownloadHandler();
        UnityWebRequestAsyncOperation operation;
        volatile WebResult result;

        UnityWebRequest(string url)
        {
            requestUrl = url;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri);
        }

        public DownloadHandler downloadHandler { get { return handler; } }

        /// <summary>True when the request failed to reach the server (an HTTP error status is not a network error).</summary>
        public bool isNetworkError { get { WebResult r = result; return r != null && r.networkError; } }

        /// <summary>True when the server answered with an HTTP error status.</summary>
        public bool isHttpError { get { WebResult r = result; return r != null && r.error != null && !r.networkError; } }

        public AsyncOperation Send()
        {
            if (operation == null)
            {
                operation = new UnityWebRequestAsyncOperation();
                UnityWebRequestAsyncOperation op = operation;
                WebFetch.Start(requestUrl, r =>
                {
                    handler.received = r.bytes;
                    result = r;
                    op.finished = true;
                });
            }
            return operation;
        }

        public void Dispose() { }
    }
}
