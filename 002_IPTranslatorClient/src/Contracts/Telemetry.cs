/*
 * The telemetry record that a telemetry client sends: its timestamp, its kind (trace, event, error
 * or fatal), a message, details and free-form JSON data.
 */
using System;
using Newtonsoft.Json.Linq;
using IPTranslator.Contracts.Clients;

namespace IPTranslator.Contracts.Clients
{
    public enum TelemetryType
    {
        Trace,
        Event,
        Error,
        Fatal
    }
}

namespace IPTranslator.Contracts.Dtos
{
    public class TelemetryReportDto
    {
        public DateTimeOffset Timestamp { get; set; }
        public TelemetryType Type { get; set; }
        public string Message { get; set; }
        public string Details { get; set; }
        public JObject Data { get; set; }
    }
}
