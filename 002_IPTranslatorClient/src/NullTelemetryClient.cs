/*
 * Telemetry client that discards everything: Report accepts any report, including null, and
 * returns an already completed task without doing any work.
 */
#nullable enable

using IPTranslator.Contracts.Dtos;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace IPTranslator.Client
{
    public class NullTelemetryClient : TelemetryClient
    {
        public NullTelemetryClient()
        {
        }

        public override Task Report(TelemetryReportDto? report, CancellationToken cancel = default)
        {
            return Task.CompletedTask;
        }
    }
}
