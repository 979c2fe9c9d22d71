/*
 * Forwards Serilog log events to a telemetry service. Each event becomes a TelemetryReportDto
 * holding a mapped type, the rendered message, the exception text and the properties as strings.
 * The report goes through the shared TelemetryClient.Current when it is set; otherwise it goes
 * through a client built for the configured URI, which also serves as the fallback.
 */
using Serilog.Core;
using Serilog.Events;
using System;
using IPTranslator.Contracts.Clients;
using System.Threading.Tasks;
using IPTranslator.Contracts.Dtos;
using IO=System.IO;

namespace IPTranslator.Client {
    public class TelemetryEventSink : ILogEventSink {
        private readonly IFormatProvider formatProvider;
        /// <summary>
        /// Fallback client built once from the constructor's URI and reused for every event.
        /// </summary>
        private readonly WebApiTelemetryClient defaultClient;

        public TelemetryEventSink(string uri, IFormatProvider formatProvider) {
            this.formatProvider = formatProvider;
            this.defaultClient = new WebApiTelemetryClient(uri);
        }

        /// <summary>
        /// Starts the report without awaiting it, so the logging call returns before sending
        /// finishes; EmitAsync catches its own exceptions.
        /// </summary>
        public void Emit(LogEvent logEvent) => EmitAsync(logEvent);

        private async Task EmitAsync(LogEvent logEvent) {
            try {
                var message = logEvent.RenderMessage(formatProvider);
                // Only Verbose, Error and Fatal have their own telemetry types; Debug, Information
                // and Warning all fall to Event, so a Warning is reported as TelemetryType.Event.
                var report = new TelemetryReportDto {
                    Timestamp = logEvent.Timestamp,
                    Type = logEvent.Level == LogEventLevel.Verbose ? TelemetryType.Trace
                        : logEvent.Level == LogEventLevel.Error ? TelemetryType.Error
                        : logEvent.Level == LogEventLevel.Fatal ? TelemetryType.Fatal : TelemetryType.Event,
                    Message = message,
                    Details = logEvent.Exception?.ToString(),
                    Data = this.ToJObject(logEvent.Properties)
                };
                // If the shared client throws, the same report is sent once more through
                // defaultClient; if that also throws, the outer catch drops the event.
                if(TelemetryClient.Current != null) {
                    var failed = false;
                    try {
                        await TelemetryClient.Current.Report(report);
                    }
                    catch(Exception) {
                        failed = true;
                    }
                    if(failed) {
                        await this.defaultClient.Report(report);
                    }
                }
                else {
                    await this.defaultClient.Report(report);
                }
            }
            catch(Exception) {
            }
        }

        private Newtonsoft.Json.Linq.JObject ToJObject(System.Collections.Generic.IReadOnlyDictionary<string,LogEventPropertyValue> properties) {
            var response = new Newtonsoft.Json.Linq.JObject();
            // Null properties yield an empty object rather than an exception.
            if(properties != null) {
                foreach(var key in properties.Keys) {
                    // A property whose rendering throws is skipped, so the remaining properties
                    // are still included.
                    try {
                        var property = properties[key];
                        var writer = new IO.StringWriter();
                        property.Render(writer);
                        // Each value is stored as its rendered text, so nested structures arrive
                        // as strings rather than as JSON objects.
                        response[key] = writer.ToString();
                    }
                    catch(Exception) { }
                }
            }
            return response;
        }
    }
}
