/*
 * Hands out HttpClient instances for downloads. HttpClientFactoryExtn picks one of the named
 * clients registered by AddDownloadManager, depending on whether a proxy is given.
 * LegacyHttpClientFactory instead builds a new handler around the given proxy on every call.
 */
using System.Net;

namespace Torritix.SupportAssist.Client.DownloadManager
{
    public class HttpClientFactoryExtn : IHttpClientFactoryExtn
    {
        private readonly IHttpClientFactory _clientFactory;
        private HttpClient _clientWithoutProxy;
        private static readonly object locker = new object();

        public HttpClientFactoryExtn(IHttpClientFactory clientFactory)
        {
            _clientFactory = clientFactory;
        }

        public HttpClient CreateClient(IWebProxy proxy)
        {
            if (proxy != null)
            {
                // The proxied named client's handler reads WebRequest.DefaultWebProxy when it is
                // built, so the proxy is stored globally first; this changes the default proxy for
                // the whole process.
                WebRequest.DefaultWebProxy = proxy;
                return _clientFactory.CreateClient("DownloadManagerHttpClientWithProxy");
            }
            else
            {
                // The lock makes concurrent first calls create and cache a single no-proxy client,
                // which every later null-proxy call reuses.
                lock (locker)
                {
                    if (_clientWithoutProxy == null)
                        _clientWithoutProxy = _clientFactory.CreateClient("DownloadManagerHttpClientWithoutProxy");
                }
                return _clientWithoutProxy;
            }
        }
    }

    public class LegacyHttpClientFactory : IHttpClientFactoryExtn
    {
        private static readonly object _syncObject = new object();

        private HttpClient Client { get; set; }

        public HttpClient CreateClient(IWebProxy proxy)
        {
            lock (_syncObject)
            {
                // The proxy is used only when it is non-null and not the same object as the
                // current default proxy.
                HttpClientHandler clientHandler = new()
                {
                    Proxy = proxy,
                    UseProxy = proxy != null && proxy != WebRequest.DefaultWebProxy
                };
                Client = new HttpClient(clientHandler);
                return Client;
            }
        }
    }
}
