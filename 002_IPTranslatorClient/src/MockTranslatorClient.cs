/*
 * Stands in for a real translation service client: every operation waits a fixed delay and then
 * returns canned or input-derived results, with no network call. The convenience overloads (Cancel
 * by id, and Align and Translate with loose arguments) build a request object, forward it to the
 * matching request-based overload and unwrap the one field the caller needs. Align and Translate
 * echo the caller's text with one range spanning the whole string and the highest byte score, so
 * callers can exercise their result handling. No state is kept between calls, and each call builds
 * fresh objects.
 */
using IPTranslator.Contracts.Actions;
using IPTranslator.Contracts.Actions.Translate;
using NLP.Common;
using NLP.Common.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IPTranslator.Client
{
    public class MockTranslatorClient : ITranslatorClient
    {
        public async Task Cancel(System.Guid requestId, System.Threading.CancellationToken cancel = default(System.Threading.CancellationToken))
        {
            // Wraps the id in a Cancel request and discards the empty response, so the only
            // observable effects are the one-second delay and a possible cancellation exception.
            await Cancel(new Contracts.Actions.Cancel.Request { RequestId = requestId }, cancel);
        }

        public async Task<Alignment> Align(
            Contracts.DocumentRef documentRef,
            string source,
            string target,
            string model,
            string sourceLanguage,
            string targetLanguage,
            AlignOptions options = null,
            System.Threading.CancellationToken cancel = default(System.Threading.CancellationToken)
        )
        {
            // A null options argument becomes a default AlignOptions, so the forwarded request
            // never carries null Options.
            var request = new Contracts.Actions.Align.Request()
            {
                DocumentRef = documentRef,
                Model = model,
                Source = source,
                SourceLanguage = sourceLanguage,
                Target = target,
                TargetLanguage = targetLanguage,
                Options = options ?? new AlignOptions(),
            };

            var resp = await Align(request, cancel);
            // Only the Alignment is returned; RequestId and ActualModel from the response are
            // dropped.
            return resp.Alignment;
        }

        public async Task<List<Translation>> Translate(
            Contracts.DocumentRef documentRef,
            string source,
            string target,
            string model,
            string sourceLanguage,
            string targetLanguage,
            TranslateOptions options = null,
            System.Threading.CancellationToken cancel = default(System.Threading.CancellationToken)
        )
        {
            // Built like the Align request above, with a default TranslateOptions in place of
            // null.
            var request = new Contracts.Actions.Translate.Request()
            {
                DocumentRef = documentRef,
                Model = model,
                Source = source,
                SourceLanguage = sourceLanguage,
                Target = target,
                TargetLanguage = targetLanguage,
                Options = options ?? new TranslateOptions(),
            };

            var resp = await Translate(request, cancel);
            // Returns the list from the response, which the request-based overload always fills
            // with exactly one Translation.
            return resp.Translations;
        }

        public async Task<bool> TestConnection(
            int timeout
        )
        {
            // Always reports success after a one-second pause.
            await Task.Delay(1000);
            return true;
        }

        public async Task<Contracts.Actions.Align.Response> Align(
            Contracts.Actions.Align.Request request,
            System.Threading.CancellationToken cancel = default(System.Threading.CancellationToken)
        )
        {
            // The token is checked only after the delay, so cancelling does not shorten the wait:
            // a cancelled call still takes three seconds and then throws
            // OperationCanceledException.
            await Task.Delay(3000);
            cancel.ThrowIfCancellationRequested();
            // Each range covers its whole input, e.g. Source "abc" gives SourceTextRange(0, 3). A
            // null Source or Target throws NullReferenceException when Length is read.
            return new Contracts.Actions.Align.Response
            {
                RequestId = request.RequestId,
                ActualModel = request.Model,
                Alignment = new Alignment
                {
                    SourceText = request.Source,
                    TargetText = request.Target,
                    SourceRanges = new List<SourceTextRange>
                    {
                         new SourceTextRange(0, request.Source.Length),
                    },
                    TargetRanges = new List<TargetTextRange>
                    {
                        new TargetTextRange(0, 0, request.Target.Length),
                    },
                    QuantizedAlignmentScore = new List<byte> { 255 },
                },
            };
        }

        public async Task<Contracts.Actions.Cancel.Response> Cancel(
            Contracts.Actions.Cancel.Request request,
            System.Threading.CancellationToken cancel = default(System.Threading.CancellationToken)
        )
        {
            // After the delay and the token check, the response carries no data.
            await Task.Delay(1000);
            cancel.ThrowIfCancellationRequested();
            return new Contracts.Actions.Cancel.Response
            {
            };
        }

        public async Task<Contracts.Actions.Ping.Response> Ping(
            Contracts.Actions.Ping.Request request,
            System.Threading.CancellationToken cancel = default(System.Threading.CancellationToken)
        )
        {
            await Task.Delay(1000);
            cancel.ThrowIfCancellationRequested();

            // A new InstanceId is generated on every call, so two pings never report the same
            // instance; the two-model list is the same each time.
            return new Contracts.Actions.Ping.Response
            {
                InstanceId = System.Guid.NewGuid(),
                AvailableModels = new List<ModelInfo>
                {
                    new ModelInfo{Name = "ende-q2",
                        SourceLanguage = "en",
                        TargetLanguage = "de"},
                    new ModelInfo{Name = "deen-f1",
                        SourceLanguage = "de",
                        TargetLanguage = "en"},
                },
            };
        }

        public async Task<Contracts.Actions.GetApiKey.Response> GetApiKey(
            Contracts.Actions.GetApiKey.Request request,
            System.Threading.CancellationToken cancel = default(System.Threading.CancellationToken)
        )
        {
            await Task.Delay(1000);
            cancel.ThrowIfCancellationRequested();

            // The same fixed key is returned whatever the request contains.
            return new Contracts.Actions.GetApiKey.Response
            {
                ApiKey = "1234567890",
            };
        }

        public async Task<Response> Translate(
            Request request,
            System.Threading.CancellationToken cancel = default(System.Threading.CancellationToken)
        )
        {
            // The longest delay in this client, five seconds, followed by the same after-delay
            // token check as the other operations.
            await Task.Delay(5000);
            cancel.ThrowIfCancellationRequested();
            // The existing target text is kept and a marker appended; a null Target concatenates
            // as an empty string, leaving only the marker.
            string translatedText = request.Target + " [translated text]";

            return new Response
            {
                RequestId = request.RequestId,
                ActualModel = request.Model,
                Translations = new List<Translation>
                {
                    new Translation{
                        // Worked example: Target "Hallo" gives "Hallo [translated text]" of length
                        // 23, so the target range is (0, 0, 23) and TargetTextPastIndex is 5, the
                        // point where the appended marker begins; a null Target gives index 0.
                        // Source is not null-guarded, so a null Source throws here.
                        SourceText = request.Source,
                        TargetText = translatedText,
                        SourceRanges = new List<SourceTextRange>
                        {
                            new SourceTextRange(0, request.Source.Length),
                        },
                        TargetRanges =
                        new List<TargetTextRange>
                        {
                            new TargetTextRange(0, 0, translatedText.Length),
                        },
                        QuantizedAlignmentScore = new List<byte> { 255 },
                        Score = 0,
                        TargetTextPastIndex = request.Target?.Length ?? 0,
                    }
                },
            };
        }

        public async Task<Contracts.Actions.Capture.Response> Capture(
            Contracts.Actions.Capture.Request request,
            System.Threading.CancellationToken cancel = default(System.Threading.CancellationToken)
        )
        {
            // The shortest delay in this client; the response is empty.
            await Task.Delay(500);
            cancel.ThrowIfCancellationRequested();
            return new Contracts.Actions.Capture.Response
            {
            };
        }

        public async Task<Contracts.Actions.Usage.Response> Usage(
            Contracts.Actions.Usage.Request request,
            System.Threading.CancellationToken cancel = default(System.Threading.CancellationToken)
        )
        {
            // The report is fixed apart from the two GUIDs, which are new on each call; the
            // cancellation token is not checked in this method.
            await Task.Delay(1000);
            return new Contracts.Actions.Usage.Response
            {
                InstanceId = System.Guid.NewGuid(),
                UsageReport = new Contracts.UsageReport
                {
                    UserRef = new Contracts.UserRef(System.Guid.NewGuid(), "email@email.org"),
                    LicenseName = "Open Beta 2021H1",
                    LicenseeName = "xxx",
                    WordsUsed = 123,
                    SegmentsUsed = 10,
                    DocumentsUsed = 3,
                    DocumentsRemaining = 5,
                    StartOfPeriod = new System.DateTime(2021, 3, 11),
                    Details = new List<Contracts.UsageReportDetails>
                    {
                        new Contracts.UsageReportDetails
                        {
                            // The single detail row is not tied to any real document.
                            DocumentRef = Contracts.DocumentRef.Empty,
                            Segments = 100,
                            Words = 1500,
                        },
                    },
                },
            };
        }

        public async Task<Contracts.Actions.Join.Response> Join(
            Contracts.Actions.Join.Request request,
            System.Threading.CancellationToken cancel = default(System.Threading.CancellationToken)
        )
        {
            // Returns the same joined entity name for every request, without checking the token.
            await Task.Delay(1000);
            return new Contracts.Actions.Join.Response
            {
                JoinedEntity = "My Org",
            };
        }

        public async Task<Contracts.Actions.Update.Response> Update(
            Contracts.Actions.Update.Request request,
            System.Threading.CancellationToken cancel = default(System.Threading.CancellationToken)
        )
        {
            // The response always carries a null segmentation configuration, so callers receive no
            // JSON to parse.
            await Task.Delay(1000);
            return new Contracts.Actions.Update.Response
            {
                SegmentationConfigJson = null,
            };
        }
    }
}
