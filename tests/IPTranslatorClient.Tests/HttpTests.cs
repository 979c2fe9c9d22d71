/*
 * Uses an HttpListener on a free loopback port as a one-request server to inspect what the client
 * sends. AnswerOnce is started before the client call, takes a single request, replies with a
 * fixed body and hands back the Authorization header and body. One test checks the API key header
 * on a Ping; the other checks that a Serilog telemetry sink posts only events at or above Warning,
 * as JSON.
 */
using System.IO;
using System.Net;
using System.Threading.Tasks;
using IPTranslator.Client;
using IPTranslator.Contracts.Dtos;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Events;
using Xunit;
using Actions = IPTranslator.Contracts.Actions;

namespace IPTranslatorClient.Tests
{
    public class HttpTests
    {
        /// <summary>Answers one request with the given body and hands back the request's authorization header and body.</summary>
        private static async Task<(string authorization, string body)> AnswerOnce(HttpListener listener, string answer)
        {
            var context = await listener.GetContextAsync();
            var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            // Disposing the writer closes the response stream, which completes the reply before
            // the header is read and returned.
            using (var writer = new StreamWriter(context.Response.OutputStream))
                await writer.WriteAsync(answer);
            return (context.Request.Headers["Authorization"], body);
        }

        private static HttpListener Listen(out string url)
        {
            url = $"http://127.0.0.1:{StandInService.FreePort()}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            return listener;
        }

        [Fact]
        public async Task RequestsCarryTheApiKey()
        {
            using var listener = Listen(out var url);
            // Not awaited here, so the listener is already waiting before the client sends.
            var received = AnswerOnce(listener, "{\"Code\":0,\"Ping\":{}}");

            await TranslatorClient.WebApi(url, new ApiKeyMessageHandler("secret-key")).Ping(new Actions.Ping.Request());

            Assert.Equal("ApiKey secret-key", (await received).authorization);
        }

        [Fact]
        public async Task LogEventsAreReportedAsTelemetry()
        {
            using var listener = Listen(out var url);
            var received = AnswerOnce(listener, "");
            var logger = new LoggerConfiguration().WriteTo.TelemetryEventSink(url, LogEventLevel.Warning).CreateLogger();

            // Had this Information event been posted, it would be the one request AnswerOnce takes
            // and the JSON checks below would fail.
            logger.Information("Not reported.");
            logger.Error("Segment {SegId} failed.", "A1");

            var report = JObject.Parse((await received).body);
            Assert.Equal("Segment \"A1\" failed.", (string)report["Message"]);
            Assert.Equal(2, (int)report["Type"]);
            Assert.Equal("\"A1\"", (string)report["Data"]["SegId"]);
            await new NullTelemetryClient().Report(new TelemetryReportDto());
        }
    }
}
