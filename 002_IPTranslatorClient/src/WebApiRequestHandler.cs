/*
 * Sends each request envelope as one JSON POST to a fixed URL and returns the deserialized
 * response envelope with its round-trip time filled in. A non-success HTTP status throws before
 * the body is read.
 */
using IPTranslator.Contracts.Envelope;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IPTranslator.Client
{
    /// <summary>
    /// Posts the JSON request envelope to the service URL.
    /// </summary>
    public class WebApiRequestHandler : IRequestHandler
    {
        public string ServiceUrl { get; }

        private readonly HttpClient httpClient;

        public WebApiRequestHandler(string serviceUrl, HttpMessageHandler httpMessageHandler = null)
        {
            ServiceUrl = serviceUrl;
            // Passing a message handler lets the caller replace the HTTP pipeline. Without one,
            // HttpClient's default handler is used.
            httpClient = httpMessageHandler != null ? new HttpClient(httpMessageHandler) : new HttpClient();
        }

        public async Task<Response> Send(Request requestEnvelope, CancellationToken cancel)
        {
            // The stopwatch starts before serialization and is read after deserialization, so
            // TripTimeSec covers serializing, the round trip, reading the body and deserializing
            // it.
            var watch = Stopwatch.StartNew();
            var content = new StringContent(JsonConvert.SerializeObject(requestEnvelope), Encoding.UTF8, "application/json");
            using (var httpResponse = await httpClient.PostAsync(ServiceUrl, content, cancel))
            {
                httpResponse.EnsureSuccessStatusCode();
                var response = JsonConvert.DeserializeObject<Response>(await httpResponse.Content.ReadAsStringAsync());
                response.TripTimeSec = watch.Elapsed.TotalSeconds;
                return response;
            }
        }
    }
}
