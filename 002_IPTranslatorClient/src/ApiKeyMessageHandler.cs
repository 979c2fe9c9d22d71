/*
 * Adds an Authorization header with scheme "ApiKey" and the stored key to each request, then
 * passes it to an inner HttpClientHandler that this handler creates itself.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace IPTranslator.Client
{
    public class ApiKeyMessageHandler : DelegatingHandler
    {
        public string ApiKey { get; }

        public ApiKeyMessageHandler(string apiKey)
            : base(new HttpClientHandler())
        {
            ApiKey = apiKey;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // This assigns a process-wide static setting on every send, so it also affects other
            // HTTP connections in the same process.
            System.Net.ServicePointManager.SecurityProtocol = TlsVersion.Current;
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("ApiKey", ApiKey);
            return await base.SendAsync(request, cancellationToken);
        }
    }
}
