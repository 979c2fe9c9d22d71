/*
 * Runs one action sequence, TranslatesThroughEveryAction, against a freshly launched service over
 * the Web API and over a named pipe. Further tests cover starting and restarting a local service
 * process, turning response codes into exceptions through a handler that returns a fixed envelope,
 * timeout token sources, and the offline mock client. Tests in the xUnit collection "service" do
 * not run in parallel with one another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IPTranslator.Client;
using IPTranslator.Contracts;
using NLP.Common.Models;
using Xunit;
using Actions = IPTranslator.Contracts.Actions;
using Envelope = IPTranslator.Contracts.Envelope;

namespace IPTranslatorClient.Tests
{
    [Collection("service")]
    public class TranslatorClientTests
    {
        private static readonly DocumentRef Document = new DocumentRef(Guid.NewGuid(), "patent.docx", "EP01", DateTimeOffset.Now);

        /// <summary>
        /// TopK = 2, together with two entries for "opens", lets the typed Translate below expect
        /// two alternatives that differ only in that verb.
        /// </summary>
        private static readonly TranslateOptions Glossary = new TranslateOptions
        {
            TopK = 2,
            Dictionary = { new DictionaryEntry("ball valve", "Kugelventil", false), new DictionaryEntry("opens", "öffnet", false), new DictionaryEntry("opens", "geht auf", false) }
        };

        /// <summary>
        /// Ignores the request and the token and returns the same envelope every time, so
        /// response-code handling is tested without any transport.
        /// </summary>
        private class FixedHandler : IRequestHandler
        {
            private readonly Envelope.Response response;
            public FixedHandler(Envelope.Response response) => this.response = response;
            public Task<Envelope.Response> Send(Envelope.Request requestEnvelope, CancellationToken cancel) => Task.FromResult(response);
        }

        private static async Task TranslatesThroughEveryAction(ITranslatorClient client)
        {
            var ping = await client.Ping(new Actions.Ping.Request());
            Assert.Equal(new[] { "ende-stand-in", "deen-stand-in" }, ping.AvailableModels.Select(m => m.Name));

            // With "Vorher.\n" already given for the first line, a single translation comes back,
            // for the second line only, with glossary terms applied.
            var translations = await client.Translate(Document, "Before.\nThe ball valve opens.", "Vorher.\n", "ende-stand-in", "en", "de", Glossary);
            Assert.Equal("The Kugelventil öffnet.", translations.Single().TargetText);

            var typed = await client.Translate(new Actions.Translate.Request
            {
                DocumentRef = Document, Model = "ende-stand-in", Options = Glossary,
                Job = new Job("The ball valve opens.", "Das Kugelventil ")
            });
            Assert.Equal(new[] { "Das Kugelventil öffnet.", "Das Kugelventil geht auf." }, typed.Translations.Select(t => t.TargetText));
            // 16 equals the length of the given prefix "Das Kugelventil ".
            Assert.Equal(16, typed.Translations[0].TargetTextPastIndex);
            Assert.Equal(new byte[] { 255, 0, 0, 0, 0, 255, 0, 0 }, typed.Translations[0].QuantizedAlignmentScore.Take(8));

            var alignment = await client.Align(Document, "The valve", "Das Ventil", "ende-stand-in", "en", "de");
            // In "Das Ventil" the two target words start at 0 and 4.
            Assert.Equal(new[] { 0, 4 }, alignment.TargetRanges.Select(r => r.Start));
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, alignment.QuantizedAlignmentScore);

            var usage = await client.Usage(new Actions.Usage.Request());
            // Only a lower bound is checked, since usage includes the translations made earlier in
            // the run.
            Assert.True(usage.UsageReport.WordsUsed >= 10);
            Assert.NotEmpty((await client.GetApiKey(new Actions.GetApiKey.Request())).ApiKey);
            await client.Cancel(Guid.NewGuid());
            await client.Capture(new Actions.Capture.Request { DocumentRef = Document, Job = new Job("a", "b") });
            await client.Join(new Actions.Join.Request());
            await client.Update(new Actions.Update.Request());
            Assert.True(await client.TestConnection(3000));

            // An unknown model must surface as a ServiceException with ResponseCode.Error rather
            // than as a result.
            var error = await Assert.ThrowsAsync<ServiceException>(() => client.Translate(Document, "x", "", "xx-unknown", "en", "de"));
            Assert.Equal(ResponseCode.Error, error.Code);
        }

        [Fact]
        public async Task WebApiClientTranslates()
        {
            using var service = new StandInService();
            await TranslatesThroughEveryAction(TranslatorClient.WebApi(service.Url));
            // Nothing listens on a new free port, so TestConnection must return false rather than
            // throw.
            Assert.False(await TranslatorClient.WebApi($"http://127.0.0.1:{StandInService.FreePort()}/").TestConnection(2000));
        }

        [Fact]
        public async Task NamedPipeClientTranslates()
        {
            using var service = new StandInService();
            await TranslatesThroughEveryAction(TranslatorClient.NamedPipe(service.PipeName));
        }

        [Fact]
        public async Task LocalServiceStartsRestartsAndStops()
        {
            var local = new LocalTranslatorService(StandInService.ExecutablePath,
                serviceArgs: new Dictionary<string, string> { ["TranslatorService:Url"] = $"http://127.0.0.1:{StandInService.FreePort()}/" });

            Assert.True(await local.TryStartLocalService());
            Assert.True(local.Running);
            Assert.True(await local.TryRestartLocalService());
            // NamedPipe() without a name reaches the restarted service, so its default pipe is the
            // one the local service serves.
            Assert.True(await TranslatorClient.NamedPipe().TestConnection(3000));

            local.Dispose();
            // Running is polled for up to five seconds, since it need not turn false the moment
            // Dispose returns.
            Assert.True(SpinWait.SpinUntil(() => !local.Running, 5000));
            // A missing executable gives false instead of an exception; the 500 ms ping timeout
            // keeps the failure quick.
            Assert.False(await new LocalTranslatorService("/nowhere/service", pingTimeoutMilliseconds: 500).TryStartLocalService());
        }

        [Fact]
        public async Task ResponseCodesBecomeExceptions()
        {
            // Cancelled maps to OperationCanceledException. QuotaExceeded maps to
            // QuotaExceededException, which carries Message and carries ResolveErrorUri as
            // UpgradeUri.
            var cancelled = new TranslatorClient(new FixedHandler(new Envelope.Response { Code = ResponseCode.Cancelled, Message = "stop" }));
            await Assert.ThrowsAsync<OperationCanceledException>(() => cancelled.Ping(new Actions.Ping.Request()));

            var quota = new TranslatorClient(new FixedHandler(new Envelope.Response { Code = ResponseCode.QuotaExceeded, Message = "quota", ResolveErrorUri = "https://upgrade.example/" }));
            var ex = await Assert.ThrowsAsync<QuotaExceededException>(() => quota.Translate(Document, "a", "", "m", "en", "de"));
            Assert.Equal(("quota", "https://upgrade.example/"), (ex.Message, ex.UpgradeUri));

            // Code keeps its default value, which must count as success so that the Ping payload
            // is returned.
            var ok = new TranslatorClient(new FixedHandler(new Envelope.Response { Ping = new Actions.Ping.Response() }));
            Assert.NotNull(await ok.Ping(new Actions.Ping.Request()));
        }

        [Fact]
        public async Task TimeoutsCancelTheLinkedSource()
        {
            // The 50 ms timeout source cancels the linked source, which ends the 5 s delay early;
            // the timeout source is itself cancelled afterwards.
            using var linked = new CancellationTokenSource().WithTimeout(50, out var timeout);
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Task.Delay(5000, linked.Token));
            Assert.True(timeout.IsCancellationRequested);
            Assert.False(new CancellationTokenSource().WithTimeout(TimeSpan.FromMinutes(1), out _).IsCancellationRequested);
            // A zero timeout token is expected to be cancelled at once, so its wait handle is set
            // well within a second.
            Assert.True(CancellationTokenSourceExtensions.TimeoutToken(TimeSpan.Zero).WaitHandle.WaitOne(1000));
        }

        [Fact]
        public async Task MockClientAnswersOffline()
        {
            var client = new MockTranslatorClientFactory().Create();

            var ping = client.Ping(new Actions.Ping.Request());
            var alignment = client.Align(DocumentRef.Empty, "valve", "Ventil", "ende-q2", "en", "de");

            Assert.Equal(new[] { "ende-q2", "deen-f1" }, (await ping).AvailableModels.Select(m => m.Name));
            Assert.Equal("Ventil", (await alignment).TargetText);
            Assert.Equal("1234567890", (await client.GetApiKey(new Actions.GetApiKey.Request())).ApiKey);
        }
    }
}
