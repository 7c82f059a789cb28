// Stand-in for the game's content servers (localization, ads config, other apps, media): an HTTP proxy that serves <folder>/<host>/<path> from disk.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Stubs.Content
{
    /// <summary>
    /// Answers requests sent through it as a proxy (absolute URI in the request line) with the file
    /// <folder>/<host>/<path>; 404 when the file is missing or the path leads outside the folder.
    /// </summary>
    public class ContentServer
    {
        private readonly string root;
        private readonly HttpListener listener = new HttpListener();

        public ContentServer(string folder, int port)
        {
            root = Path.GetFullPath(folder);
            // The "*" prefix matches whatever host a proxied request names.
            listener.Prefixes.Add("http://*:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; } // listener stopped
                try { Answer(context); }
                catch (Exception) { }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            string file = FileFor(context.Request.Url);
            if (file == null || !File.Exists(file))
            {
                // Answers as a web server does: a 404 status with a "Not Found" body (the game looks for it).
                byte[] body = System.Text.Encoding.ASCII.GetBytes("404 Not Found");
                response.StatusCode = 404;
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
                return;
            }
            byte[] bytes = File.ReadAllBytes(file);
            response.StatusCode = 200;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        /// <summary>The file for a URL, or null when it would lie outside the folder.</summary>
        private string FileFor(Uri url)
        {
            if (url == null)
                return null;
            string path = Uri.UnescapeDataString(url.AbsolutePath).TrimStart('/');
            string full = Path.GetFullPath(Path.Combine(root, url.Host, path));
            string hostRoot = Path.GetFullPath(Path.Combine(root, url.Host)) + Path.DirectorySeparatorChar;
            if (url.Host.Length == 0 || !full.StartsWith(hostRoot, StringComparison.Ordinal))
                return null;
            return full;
        }
    }

    public static class Program
    {
        /// <summary>Usage: ContentServer &lt;folder&gt; &lt;port&gt;</summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ContentServer <folder> <port>");
                return 1;
            }
            var server = new ContentServer(args[0], int.Parse(args[1]));
            server.Start();
            Console.WriteLine("Serving " + Path.GetFullPath(args[0]) + " as a proxy on port " + args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
