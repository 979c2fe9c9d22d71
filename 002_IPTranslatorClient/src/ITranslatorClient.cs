/*
 * Declares the client side of the translator service. The client interface offers convenience
 * calls (document, texts, model and languages in; an alignment or translations out) next to one
 * raw call for each envelope action. There is also a factory abstraction that yields clients, a
 * transport abstraction that turns one request envelope into one response envelope, and two
 * exceptions for service failures. The raw calls match the envelope properties one to one: each
 * action has a request type, a response type and a method.
 */
using IPTranslator.Contracts;
using NLP.Common.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Actions = IPTranslator.Contracts.Actions;

namespace IPTranslator.Client
{
    /// <summary>
    /// The translator service's actions, whatever transport carries them.
    /// </summary>
    public interface ITranslatorClient
    {
        Task Cancel(Guid requestId, CancellationToken cancel = default);
        Task<Alignment> Align(DocumentRef documentRef, string source, string target, string model, string sourceLanguage, string targetLanguage, AlignOptions options = null, CancellationToken cancel = default);
        Task<List<Translation>> Translate(DocumentRef documentRef, string source, string target, string model, string sourceLanguage, string targetLanguage, TranslateOptions options = null, CancellationToken cancel = default);
        Task<bool> TestConnection(int timeout);

        Task<Actions.Align.Response> Align(Actions.Align.Request request, CancellationToken cancel = default);
        Task<Actions.Cancel.Response> Cancel(Actions.Cancel.Request request, CancellationToken cancel = default);
        Task<Actions.Capture.Response> Capture(Actions.Capture.Request request, CancellationToken cancel = default);
        Task<Actions.GetApiKey.Response> GetApiKey(Actions.GetApiKey.Request request, CancellationToken cancel = default);
        Task<Actions.Join.Response> Join(Actions.Join.Request request, CancellationToken cancel = default);
        Task<Actions.Ping.Response> Ping(Actions.Ping.Request request, CancellationToken cancel = default);
        Task<Actions.Translate.Response> Translate(Actions.Translate.Request request, CancellationToken cancel = default);
        Task<Actions.Update.Response> Update(Actions.Update.Request request, CancellationToken cancel = default);
        Task<Actions.Usage.Response> Usage(Actions.Usage.Request request, CancellationToken cancel = default);
    }

    /// <summary>
    /// Callers such as TranslatorView receive only a factory and get clients from it without
    /// knowing the transport. TranslatorClientFactory adds nothing beyond the abstract Create.
    /// </summary>
    public interface ITranslatorClientFactory
    {
        ITranslatorClient Create();
    }

    public abstract class TranslatorClientFactory : ITranslatorClientFactory
    {
        public abstract ITranslatorClient Create();
    }

    /// <summary>
    /// Carries a request envelope to the service and brings back its response envelope.
    /// </summary>
    public interface IRequestHandler
    {
        /// <summary>
        /// Unlike the client methods, cancellation is a required parameter here, not defaulted.
        /// </summary>
        Task<Contracts.Envelope.Response> Send(Contracts.Envelope.Request requestEnvelope, CancellationToken cancel);
    }

    /// <summary>
    /// Carries the service's ResponseCode with the message, so callers can tell Error from
    /// Cancelled.
    /// </summary>
    public class ServiceException : Exception
    {
        public ResponseCode Code { get; }

        public ServiceException(ResponseCode code, string message)
            : base(message)
        {
            Code = code;
        }
    }

    /// <summary>
    /// Derives from Exception, not ServiceException, so a catch of ServiceException does not catch
    /// it. UpgradeUri carries the address to show next to the message.
    /// </summary>
    public class QuotaExceededException : Exception
    {
        public string UpgradeUri { get; }

        public QuotaExceededException(string message, string upgradeUri)
            : base(message)
        {
            UpgradeUri = upgradeUri;
        }
    }
}
