/*
 * Runs a local HTTP server for download tests. The constructor starts the listener and an accept
 * loop on a background task. Each request is answered on its own task, which reads the content,
 * DelayMilliseconds and RangeHeaders. Dispose closes the listener, which ends the loop.
 */
using System.Net;
using System.Net.Sockets;

namespace Torritix.SupportAssist.Client.DownloadManager.Tests
{
    /// <summary>
    /// Serves one byte array on 127.0.0.1 with HEAD, Accept-Ranges and Range (206) support; any
    /// path ending in "missing" answers 404. It also answers requests sent to it as a proxy.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly byte[] _content;

        public TestServer(byte[] content)
        {
            _content = content;
            // The port comes from binding port 0 so the OS picks a free one. That socket is then
            // released for HttpListener.
            Port = FreePort();
            // The "+" host wildcard matches any Host header, so proxied requests naming other
            // hosts still reach this listener.
            _listener.Prefixes.Add($"http://+:{Port}/");
            _listener.Start();
            _ = Task.Run(ServeAsync);
        }

        public int Port { get; }

        /// <summary>
        /// Pause after each 4 KiB sent, to send slowly.
        /// </summary>
        public int DelayMilliseconds { get; set; }

        /// <summary>
        /// Each Range header value from a GET is appended here as its request is handled, so tests
        /// can check resume offsets.
        /// </summary>
        public List<string> RangeHeaders { get; } = new();

        public string Url(string path) => $"http://127.0.0.1:{Port}/{path}";

        public static int FreePort()
        {
            TcpListener listener = new(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose() => _listener.Close();

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch
                {
                    // After Close, GetContextAsync throws, and returning here ends the accept
                    // loop.
                    return;
                }
                // A separate task per request keeps a slow, delayed response from blocking other
                // requests.
                _ = Task.Run(() => RespondAsync(context));
            }
        }

        private async Task RespondAsync(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                if (context.Request.Url.AbsolutePath.EndsWith("missing"))
                {
                    response.StatusCode = 404;
                    response.Close();
                    return;
                }
                response.AddHeader("Accept-Ranges", "bytes");
                int start = 0;
                string range = context.Request.Headers["Range"];
                if (range != null && context.Request.HttpMethod == "GET")
                {
                    RangeHeaders.Add(range);
                    // Only the "bytes=N-" form is parsed. For example, "bytes=1000-" on 5000 bytes
                    // gives start 1000, Content-Range "bytes 1000-4999/5000" and length 4000.
                    start = int.Parse(range["bytes=".Length..].TrimEnd('-'));
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", $"bytes {start}-{_content.Length - 1}/{_content.Length}");
                }
                // HEAD requests get this length but no body.
                response.ContentLength64 = _content.Length - start;
                if (context.Request.HttpMethod == "GET")
                {
                    for (int offset = start; offset < _content.Length; offset += 4096)
                    {
                        await response.OutputStream.WriteAsync(_content.AsMemory(offset, Math.Min(4096, _content.Length - offset)));
                        // The pause also follows the final chunk.
                        await Task.Delay(DelayMilliseconds);
                    }
                }
                response.Close();
            }
            catch
            {
                // Any failure, such as a client disconnect or an unparsable Range, aborts the
                // connection.
                response.Abort();
            }
        }
    }
}
