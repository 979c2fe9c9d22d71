/*
 * Adds a Serilog configuration method that registers a TelemetryEventSink for the given URI,
 * passing it only events at or above minimumLevel.
 */
using System;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace IPTranslator.Client {
    public static class TelemetryEventSinkExtensions {
        public static LoggerConfiguration TelemetryEventSink(
                  this LoggerSinkConfiguration loggerConfiguration, 
                  string uri, 
                  LogEventLevel minimumLevel, 
                  IFormatProvider formatProvider = null) {
            // A null formatProvider is passed to the sink unchanged and used there when rendering
            // messages.
            return loggerConfiguration.Sink(new TelemetryEventSink(uri, formatProvider), minimumLevel);
        }
    }
}
