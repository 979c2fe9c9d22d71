/*
 * Wraps each service action in a request envelope, sends it through the injected IRequestHandler
 * and unwraps the matching field of the response envelope. Every action method follows the same
 * path: log the call, build an Envelope.Request with its one action set, await Send, log the
 * returned code and timings, then let ThrowOnError turn any non-Ok code into an exception before
 * the payload is returned. Align and Translate also ask the service to cancel their request id
 * when they end with an OperationCanceledException. The WebApi and NamedPipe factories only choose
 * which handler is injected.
 */
using IPTranslator.Contracts;
using AlignAction = IPTranslator.Contracts.Actions.Align;
using CancelAction = IPTranslator.Contracts.Actions.Cancel;
using CaptureAction = IPTranslator.Contracts.Actions.Capture;
using GetApiKeyAction = IPTranslator.Contracts.Actions.GetApiKey;
using JoinAction = IPTranslator.Contracts.Actions.Join;
using PingAction = IPTranslator.Contracts.Actions.Ping;
using TranslateAction = IPTranslator.Contracts.Actions.Translate;
using UpdateAction = IPTranslator.Contracts.Actions.Update;
using UsageAction = IPTranslator.Contracts.Actions.Usage;
using Envelope = IPTranslator.Contracts.Envelope;
using NLP.Common.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IPTranslator.Client
{
    public class TranslatorClient : ITranslatorClient
    {
        /// <summary>
        /// Must be non-null: every action method calls Send on it without a check, so a null
        /// handler passed to the constructor fails only at the first call, with a
        /// NullReferenceException.
        /// </summary>
        public IRequestHandler RequestHandler { get; }

        public TranslatorClient(IRequestHandler requestHandler)
        {
            RequestHandler = requestHandler;
        }

        /// <summary>
        /// Both arguments go straight to WebApiRequestHandler; a null httpMessageHandler is
        /// forwarded as is, and its handling is decided there.
        /// </summary>
        public static TranslatorClient WebApi(
            string serviceUrl = "https://translation-service.example",
            System.Net.Http.HttpMessageHandler httpMessageHandler = null)
        {
            var requestHandler = new WebApiRequestHandler(serviceUrl, httpMessageHandler);
            return new TranslatorClient(requestHandler);
        }

        /// <summary>
        /// A null pipeName is forwarded unchanged to NamedPipeRequestHandler.
        /// </summary>
        public static TranslatorClient NamedPipe(string pipeName = null)
        {
            return new TranslatorClient(new NamedPipeRequestHandler(pipeName));
        }

        /// <summary>
        /// Builds a Cancel request for the id and discards the response payload; exceptions from
        /// ThrowOnError and from Send still reach the caller.
        /// </summary>
        public async Task Cancel(Guid requestId, CancellationToken cancel = default)
        {
            await Cancel(new CancelAction.Request { RequestId = requestId }, cancel);
        }

        /// <summary>
        /// Copies the loose arguments into an Align request, substituting default AlignOptions for
        /// null, and returns only the Alignment from the response.
        /// </summary>
        public async Task<NLP.Common.Models.Alignment> Align(DocumentRef documentRef, string source, string target, string model, string sourceLanguage, string targetLanguage, AlignOptions options = null, CancellationToken cancel = default)
        {
            var request = new AlignAction.Request
            {
                DocumentRef = documentRef,
                Model = model,
                Source = source,
                SourceLanguage = sourceLanguage,
                Target = target,
                TargetLanguage = targetLanguage,
                Options = options ?? new AlignOptions()
            };
            var resp = await Align(request, cancel);
            return resp.Alignment;
        }

        /// <summary>
        /// Same as the Align overload, but with TranslateOptions, and it returns only the
        /// Translations list.
        /// </summary>
        public async Task<List<NLP.Common.Models.Translation>> Translate(DocumentRef documentRef, string source, string target, string model, string sourceLanguage, string targetLanguage, TranslateOptions options = null, CancellationToken cancel = default)
        {
            var request = new TranslateAction.Request
            {
                DocumentRef = documentRef,
                Model = model,
                Source = source,
                SourceLanguage = sourceLanguage,
                Target = target,
                TargetLanguage = targetLanguage,
                Options = options ?? new TranslateOptions()
            };
            var resp = await Translate(request, cancel);
            return resp.Translations;
        }


        /// <summary>
        /// Cancel sends no follow-up cancel of its own: if its token fires, the exception reaches
        /// the caller directly.
        /// </summary>
        public async Task<CancelAction.Response> Cancel(CancelAction.Request request, CancellationToken cancel = default)
        {
            Log.Information("Request Cancel.");
            var requestEnvelope = new Envelope.Request { Cancel = request };
            var responseEnvelope = await RequestHandler.Send(requestEnvelope, cancel);
            // Code and both timings are logged before ThrowOnError runs, so failed responses are
            // still recorded.
            Log.Information("Reponse to Cancel {@Code}, {@ComputeTimeSec}, {@TripTimeSec}", responseEnvelope.Code, responseEnvelope.ComputeTimeSec, responseEnvelope.TripTimeSec);
            ThrowOnError(responseEnvelope);
            return responseEnvelope.Cancel;
        }

        public async Task<PingAction.Response> Ping(PingAction.Request request, CancellationToken cancel = default)
        {
            Log.Information("Request Ping.");
            var requestEnvelope = new Envelope.Request { Ping = request };
            var responseEnvelope = await RequestHandler.Send(requestEnvelope, cancel);
            Log.Information("Reponse to Ping {@Code}, {@ComputeTimeSec}, {@TripTimeSec}", responseEnvelope.Code, responseEnvelope.ComputeTimeSec, responseEnvelope.TripTimeSec);
            ThrowOnError(responseEnvelope);
            // Reached only when the code was Ok; the Ping payload is returned as carried by the
            // envelope, without a null check.
            return responseEnvelope.Ping;
        }

        public async Task<GetApiKeyAction.Response> GetApiKey(GetApiKeyAction.Request request, CancellationToken cancel = default)
        {
            Log.Information("Request GetApiKey.");
            var requestEnvelope = new Envelope.Request { GetApiKey = request };
            var responseEnvelope = await RequestHandler.Send(requestEnvelope, cancel);
            Log.Information("Reponse to GetApiKey {@Code}, {@ComputeTimeSec}, {@TripTimeSec}", responseEnvelope.Code, responseEnvelope.ComputeTimeSec, responseEnvelope.TripTimeSec);
            ThrowOnError(responseEnvelope);
            return responseEnvelope.GetApiKey;
        }

        public async Task<JoinAction.Response> Join(JoinAction.Request request, CancellationToken cancel = default)
        {
            Log.Information("Request Join.");
            var requestEnvelope = new Envelope.Request { Join = request };
            var responseEnvelope = await RequestHandler.Send(requestEnvelope, cancel);
            Log.Information("Reponse to Join {@Code}, {@ComputeTimeSec}, {@TripTimeSec}", responseEnvelope.Code, responseEnvelope.ComputeTimeSec, responseEnvelope.TripTimeSec);
            ThrowOnError(responseEnvelope);
            return responseEnvelope.Join;
        }

        public async Task<UpdateAction.Response> Update(UpdateAction.Request request, CancellationToken cancel = default)
        {
            Log.Information("Request Update.");
            var requestEnvelope = new Envelope.Request { Update = request };
            var responseEnvelope = await RequestHandler.Send(requestEnvelope, cancel);
            Log.Information("Reponse to Update {@Code}, {@ComputeTimeSec}, {@TripTimeSec}", responseEnvelope.Code, responseEnvelope.ComputeTimeSec, responseEnvelope.TripTimeSec);
            ThrowOnError(responseEnvelope);
            return responseEnvelope.Update;
        }

        /// <summary>
        /// Unlike the plain actions, the whole send sits in a try so that cancellation can be
        /// reported to the service.
        /// </summary>
        public async Task<AlignAction.Response> Align(AlignAction.Request request, CancellationToken cancel = default)
        {
            Log.Information("Request Align.");
            try
            {
                var requestEnvelope = new Envelope.Request { Align = request };
                var responseEnvelope = await RequestHandler.Send(requestEnvelope, cancel);
                Log.Information("Reponse to Align {@Code}, {@ComputeTimeSec}, {@TripTimeSec}", responseEnvelope.Code, responseEnvelope.ComputeTimeSec, responseEnvelope.TripTimeSec);
                // A Cancelled code from the service is thrown as OperationCanceledException inside
                // this try, so it also reaches the catch below and triggers a cancel request, not
                // only a fired local token.
                ThrowOnError(responseEnvelope);
                return responseEnvelope.Align;
            }
            catch (OperationCanceledException)
            {
                Log.Debug("Cancelling Align.");
                // TryCancel is not awaited: the cancel request runs on with its own token from
                // TimeoutToken(1000), while the bare throw rethrows the original exception at once
                // with its stack trace intact.
                TryCancel(request.RequestId);
                throw;
            }
        }

        /// <summary>
        /// Same flow as Align, using the Translate slot of both envelopes and sending a cancel for
        /// request.RequestId on OperationCanceledException.
        /// </summary>
        public async Task<TranslateAction.Response> Translate(TranslateAction.Request request, CancellationToken cancel = default)
        {
            Log.Information("Request Translate.");
            try
            {
                var requestEnvelope = new Envelope.Request { Translate = request };
                var responseEnvelope = await RequestHandler.Send(requestEnvelope, cancel);
                Log.Information("Reponse to Translate {@Code}, {@ComputeTimeSec}, {@TripTimeSec}", responseEnvelope.Code, responseEnvelope.ComputeTimeSec, responseEnvelope.TripTimeSec);
                ThrowOnError(responseEnvelope);
                return responseEnvelope.Translate;
            }
            catch (OperationCanceledException)
            {
                Log.Debug("Cancelling Translate.");
                TryCancel(request.RequestId);
                throw;
            }
        }

        /// <summary>
        /// Unlike Align and Translate, a cancelled Capture sends no cancel request to the service;
        /// the exception simply propagates.
        /// </summary>
        public async Task<CaptureAction.Response> Capture(CaptureAction.Request request, CancellationToken cancel = default)
        {
            Log.Information("Request Capture.");
            try
            {
                var requestEnvelope = new Envelope.Request { Capture = request };
                var responseEnvelope = await RequestHandler.Send(requestEnvelope, cancel);
                Log.Information("Reponse to Capture {@Code}, {@ComputeTimeSec}, {@TripTimeSec}", responseEnvelope.Code, responseEnvelope.ComputeTimeSec, responseEnvelope.TripTimeSec);
                ThrowOnError(responseEnvelope);
                return responseEnvelope.Capture;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
        }

        public async Task<UsageAction.Response> Usage(UsageAction.Request request, CancellationToken cancel = default)
        {
            Log.Information("Request Usage.");
            var requestEnvelope = new Envelope.Request { Usage = request };
            var responseEnvelope = await RequestHandler.Send(requestEnvelope, cancel);
            Log.Information("Reponse to Usage {@Code}, {@ComputeTimeSec}, {@TripTimeSec}", responseEnvelope.Code, responseEnvelope.ComputeTimeSec, responseEnvelope.TripTimeSec);
            ThrowOnError(responseEnvelope);
            return responseEnvelope.Usage;
        }

        /// <summary>
        /// Sends a Cancel for the id and swallows every exception, including a non-Ok cancel
        /// response and a cancelled send, so a failed cancel never surfaces to the caller.
        /// </summary>
        private async Task TryCancel(Guid requestId)
        {
            try
            {
                await Cancel(requestId, CancellationTokenSourceExtensions.TimeoutToken(1000));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Checks run in this order: Cancelled becomes OperationCanceledException, QuotaExceeded
        /// becomes QuotaExceededException carrying ResolveErrorUri, and any other code except Ok
        /// becomes ServiceException with the code. Ok returns normally.
        /// </summary>
        private void ThrowOnError(Envelope.Response responseEnvelope)
        {
            if (responseEnvelope.Code == ResponseCode.Cancelled)
            {
                throw new OperationCanceledException(responseEnvelope.Message);
            }
            if (responseEnvelope.Code == ResponseCode.QuotaExceeded)
            {
                throw new QuotaExceededException(responseEnvelope.Message, responseEnvelope.ResolveErrorUri);
            }
            // For example, Code Ok fails all three tests and the caller returns its payload, while
            // Cancelled throws at the first test and never reaches this one.
            if (responseEnvelope.Code != ResponseCode.Ok)
            {
                throw new ServiceException(responseEnvelope.Code, responseEnvelope.Message);
            }
        }

        /// <summary>
        /// Returns true only if a Ping completes with an Ok code before the timeout, given in
        /// milliseconds; any exception gives false, whether from the token firing, a transport
        /// failure, a non-Ok code, or an ArgumentOutOfRangeException from the
        /// CancellationTokenSource constructor for a negative timeout other than -1.
        /// </summary>
        public async Task<bool> TestConnection(int timeout)
        {
            try
            {
                // With timeout 2000 the source cancels its token after about two seconds; with -1
                // it never cancels, so the result then waits on Ping alone. The using disposes the
                // source on both the success and the failure path.
                using var cancelSource = new CancellationTokenSource(timeout);
                await Ping(new PingAction.Request { }, cancelSource.Token);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
