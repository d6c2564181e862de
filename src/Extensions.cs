using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.SupportAssist.Client.DownloadManager
{
    public static class Extensions
    {
        /// <summary>
        /// Add all the dependency of download manager to the host.
        /// </summary>
        /// <param name="services">Services.</param>
        /// <returns>Returns IServiceCollection.</returns>
        public static IServiceCollection AddDownloadManager(this IServiceCollection services)
        {
            // Any registration failure is swallowed and the collection is returned as far as it
            // got, so later resolves can fail instead of startup.
            try
            {
                // TryAdd keeps any implementation the host registered earlier, so calling this
                // twice or after a custom registration leaves the existing services in place.
                services.TryAddSingleton<ICertificateUtility, CertificateUtility>();
                services.TryAddSingleton<INetworkConnectionChecker, NetworkConnectionChecker>();
                services.TryAddSingleton<IProjectTypeHelper, SaProjectTypeHelper>();
                services.TryAddSingleton<IPartialFileManager, PartialFileManager>();
                services.TryAddSingleton<IHttpClientFactoryExtn, HttpClientFactoryExtn>();
                // The name must match the one HttpClientFactoryExtn passes to CreateClient; a
                // different spelling gives a default client without this handler or its
                // certificate check.
                services.AddHttpClient("DownloadManagerHttpClientWithProxy", client =>
                {
                    //------------Nothing To configure
                }).ConfigurePrimaryHttpMessageHandler((serviceProvider) => CreateMessageHandlerWithProxy(serviceProvider));

                services.AddHttpClient("DownloadManagerHttpClientWithoutProxy", client =>
                {
                    //------------Nothing To configure
                }).ConfigurePrimaryHttpMessageHandler((serviceProvider) => CreateMessageHandlerWithoutProxy(serviceProvider));

                // Transient, so each resolve gets its own manager and its own progress event
                // subscribers.
                services.TryAddTransient<IDownloadManager, DownloadManager>();
            }
            catch
            {
                //Nothing to catch
            }

            return services;
        }

        /// <summary>
        /// This creates a new HttpClientHandler object with proxy set in it.
        /// </summary>
        /// <param name="serviceProvider">Will have access to all the services.</param>
        /// <returns>New object of HttpClientHandler.</returns>
        private static HttpClientHandler CreateMessageHandlerWithProxy(IServiceProvider serviceProvider)
        {
            // The proxy is read from WebRequest.DefaultWebProxy when the handler is built, so it
            // must be set before the factory creates a handler for this client.
            return new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (sender, certificate, chain, sslPolicyErrors) => serviceProvider.GetService<ICertificateUtility>()?.ValidateUrlCertificate(certificate, sslPolicyErrors) ?? false,
                UseProxy = true,
                Proxy = WebRequest.DefaultWebProxy
            };
        }

        /// <summary>
        /// This creates a new HttpClientHandler object without proxy set in it.
        /// </summary>
        /// <param name="serviceProvider">Will have access to all the services.</param>
        /// <returns>New object of HttpClientHandler.</returns>
        private static HttpClientHandler CreateMessageHandlerWithoutProxy(IServiceProvider serviceProvider)
        {
            // Proxy is switched off, so requests go direct even when a system proxy is configured.
            return new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (sender, certificate, chain, sslPolicyErrors) => serviceProvider.GetService<ICertificateUtility>()?.ValidateUrlCertificate(certificate, sslPolicyErrors) ?? false,
                UseProxy = false,
                Proxy = null
            };
        }
    }
}
