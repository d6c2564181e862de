/*
 * Gives download code an HttpClient chosen by whether a proxy is supplied.
 */
using System.Net;

namespace Torritix.SupportAssist.Client.DownloadManager
{
    public interface IHttpClientFactoryExtn
    {
        public HttpClient CreateClient(IWebProxy proxy);
    }
}
