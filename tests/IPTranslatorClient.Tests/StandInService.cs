/*
 * Launches the translation service executable from the test output folder, passing a loopback URL
 * and a unique pipe name as environment variables, and blocks until it answers over HTTP. Dispose
 * kills the process and waits for it to exit, so each instance created in a using statement owns
 * one process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using IPTranslator.Client;

namespace IPTranslatorClient.Tests
{
    /// <summary>
    /// Starts the stand-in translation service on a free loopback port and a pipe of its own.
    /// </summary>
    public sealed class StandInService : IDisposable
    {
        public static string ExecutablePath => Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "TranslatorService.exe" : "TranslatorService");

        public string Url { get; } = $"http://127.0.0.1:{FreePort()}/";
        public string PipeName { get; } = $"IPTranslator.Tests-{Guid.NewGuid():N}";
        private readonly Process process;

        public StandInService()
        {
            var start = new ProcessStartInfo(ExecutablePath) { RedirectStandardOutput = true };
            // Double underscores stand for the .NET configuration section separator, giving the
            // keys TranslatorService:Url and TranslatorService:PipeName.
            start.Environment["TranslatorService__Url"] = Url;
            start.Environment["TranslatorService__PipeName"] = PipeName;
            process = Process.Start(start);
            if (!System.Threading.SpinWait.SpinUntil(() => TranslatorClient.WebApi(Url).TestConnection(1000).Result, 15000))
                throw new InvalidOperationException("The stand-in service did not start.");
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick an unused port. The port is released again at once, so
            // another process could still take it before the caller binds it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
