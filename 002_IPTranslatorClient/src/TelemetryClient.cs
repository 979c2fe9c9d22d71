/*
 * Abstract base for telemetry senders, declaring the asynchronous Report operation and a static
 * Current instance whose setter only this class can call.
 */
#nullable enable

using IPTranslator.Contracts.Dtos;
using System.Threading;
using System.Threading.Tasks;

namespace IPTranslator.Client
{
    public abstract class TelemetryClient : ITelemetryClient
    {
        public abstract Task Report(TelemetryReportDto? report,
            CancellationToken cancel = default);

        public static WebApiTelemetryClient? Current { get; private set; }
    }
}
