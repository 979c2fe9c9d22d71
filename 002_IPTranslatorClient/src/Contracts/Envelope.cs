/*
 * Wraps one action's request or response in a single message type, with one property per action.
 * All nine actions can therefore travel through the same transport call. The response also carries
 * the outcome code, a message, an error-resolution address and two timings.
 */
using Actions = IPTranslator.Contracts.Actions;

namespace IPTranslator.Contracts.Envelope
{
    /// <summary>
    /// A request to the translator service: exactly one action is set.
    /// </summary>
    public class Request
    {
        public Actions.Align.Request Align { get; set; }
        public Actions.Cancel.Request Cancel { get; set; }
        public Actions.Capture.Request Capture { get; set; }
        public Actions.GetApiKey.Request GetApiKey { get; set; }
        public Actions.Join.Request Join { get; set; }
        public Actions.Ping.Request Ping { get; set; }
        public Actions.Translate.Request Translate { get; set; }
        public Actions.Update.Request Update { get; set; }
        public Actions.Usage.Request Usage { get; set; }
    }

    /// <summary>
    /// The service's answer: the response of the requested action, or an error code and message.
    /// </summary>
    public class Response
    {
        /// <summary>
        /// When the JSON omits the code, it stays at Ok, the enum's first member and default value.
        /// </summary>
        public ResponseCode Code { get; set; }
        public string Message { get; set; }
        public string ResolveErrorUri { get; set; }
        public double ComputeTimeSec { get; set; }
        /// <summary>
        /// WebApiRequestHandler overwrites this after deserializing, so any value the service sends
        /// is lost.
        /// </summary>
        public double TripTimeSec { get; set; }

        public Actions.Align.Response Align { get; set; }
        public Actions.Cancel.Response Cancel { get; set; }
        public Actions.Capture.Response Capture { get; set; }
        public Actions.GetApiKey.Response GetApiKey { get; set; }
        public Actions.Join.Response Join { get; set; }
        public Actions.Ping.Response Ping { get; set; }
        public Actions.Translate.Response Translate { get; set; }
        public Actions.Update.Response Update { get; set; }
        public Actions.Usage.Response Usage { get; set; }
    }
}
