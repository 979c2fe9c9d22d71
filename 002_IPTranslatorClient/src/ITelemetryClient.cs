/*
 * Declares the telemetry reporting call and a web client that posts each report as a JSON body to
 * a fixed URI. The client throws on any non-success HTTP status, and every instance shares one
 * HttpClient.
 */
#nullable enable

using IPTranslator.Contracts.Dtos;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IPTranslator.Client
{
    public interface ITelemetryClient
    {
        Task Report(TelemetryReportDto? report, CancellationToken cancel = default);
    }

    /// <summary>
    /// Posts telemetry reports as JSON to the telemetry endpoint.
    /// </summary>
    public class WebApiTelemetryClient : TelemetryClient
    {
        /// <summary>
        /// Static, so every WebApiTelemetryClient reuses the same HttpClient instead of creating
        /// one per instance.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        public string Uri { get; }

        public WebApiTelemetryClient(string uri)
        {
            Uri = uri;
        }

        /// <summary>
        /// A null report serializes as the JSON literal null and is posted that way.
        /// </summary>
        public override async Task Report(TelemetryReportDto? report, CancellationToken cancel = default)
        {
            var content = new StringContent(JsonConvert.SerializeObject(report), Encoding.UTF8, "application/json");
            using (var response = await httpClient.PostAsync(Uri, content, cancel))
            {
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
