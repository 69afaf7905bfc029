/*
 * The one setting that points the app at other servers, read here from the environment:
 * BOLSA_SERVERS (a base address such as http://127.0.0.1:5080) takes every web request, which is
 * sent to {BOLSA_SERVERS}/{host}/{path}; BOLSA_STORAGE (an Azure storage connection string) takes
 * the table and blob storage. Unset, the code keeps the addresses and accounts it has.
 */
using Microsoft.WindowsAzure.Storage;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BolsaSanidadCVXamarin.Helpers
{
    public static class ServerSettings
    {
        public static string Servers => Environment.GetEnvironmentVariable("BOLSA_SERVERS")?.TrimEnd('/');
        public static string Storage => Environment.GetEnvironmentVariable("BOLSA_STORAGE");

        public static HttpMessageHandler Handler(HttpMessageHandler inner = null)
        {
            inner = inner ?? new HttpClientHandler();
            return string.IsNullOrEmpty(Servers) ? inner : new RedirectHandler(inner);
        }

        // The given account is made only when the setting is unset: its placeholder key is no key.
        public static CloudStorageAccount Account(Func<CloudStorageAccount> account)
        {
            return string.IsNullOrEmpty(Storage) ? account() : CloudStorageAccount.Parse(Storage);
        }

        private class RedirectHandler : DelegatingHandler
        {
            public RedirectHandler(HttpMessageHandler inner) : base(inner) { }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var uri = request.RequestUri;
                request.RequestUri = new Uri(Servers + "/" + uri.Host + uri.PathAndQuery);
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
