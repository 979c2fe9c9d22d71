using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.IO;

namespace IPTranslator.Client
{
    /// <summary>
    /// Allows starting and stopping a local IPTranslator console host process.
    /// </summary>
    public class LocalTranslatorService : IDisposable
    {
        /// <summary>
        /// Timeouts are in milliseconds. The defaults are 3000 for the ping, 5000 for the stop and
        /// 15000 for the start.
        /// </summary>
        public string ServiceExecutablePath { get; }
        public Dictionary<string, string> ServiceArgs { get; }
        public int PingTimeoutMilliseconds { get; }
        public int StopTimeoutMilliseconds { get; }
        public int StartTimeoutMilliseconds { get; }

        public bool Running
        {
            get
            {
                // This is true only for a process started by this instance that has not exited. A
                // service reachable on the pipe but started elsewhere reports false.
                return serviceProcess?.HasExited == false;
            }
        }

        private Process serviceProcess = null;

        /// <summary>
        /// Creates a new instance of the local translator process controller.
        /// The constructor's parameters can be used to override specific configuration settings of the actual service. This also sets the appropriate environment variables.
        /// </summary>
        /// <param name="serviceExecutablePath">The path to the IPTranslator.Service.ConsoleHost executable.</param>
        /// <param name="modelDiscoveryBaseDir">Override the path where the local translator is searching for translation models.</param>
        /// <param name="modelIdleTimeout">Override the idle time after which a loaded model is considered for potential automatic unload. 0 would disable automatic unloading.</param>
        /// <param name="loadModelsOnStart">Override whether the local translator should load all discovered transaltion models right on startup.</param>
        /// <param name="serviceArgs">Additional service environment variables defined in the Web API/ConsoleHost appsettings.json file. Those will overwirte any transaltion parameters setable within this constructor.</param>
        /// <param name="pingTimeoutMilliseconds">Optional timout when checking if the called service is gettings hosted via the named pipe interface.</param>
        /// <param name="stopTimeoutMilliseconds">Optional timeout when the local translator service should stop its execution.</param>
        /// <param name="startTimeoutMilliseconds">Optional timout when the local service is starting up.</param>
        public LocalTranslatorService(string serviceExecutablePath, string modelDiscoveryBaseDir = null, TimeSpan? modelIdleTimeout = null, bool? loadModelsOnStart = null, Dictionary<string, string> serviceArgs = null, int pingTimeoutMilliseconds = 3000, int stopTimeoutMilliseconds = 5000, int startTimeoutMilliseconds = 15000)
        {
            ServiceExecutablePath = serviceExecutablePath;
            // A caller-supplied dictionary is modified in place. The explicit parameters below are
            // assigned afterwards, so they replace any same key already in serviceArgs.
            ServiceArgs = serviceArgs ?? new Dictionary<string, string>();

            if(modelDiscoveryBaseDir != null)
            {
                ServiceArgs["TranslatorConfiguration:ModelDiscovery:BaseDir"] = modelDiscoveryBaseDir;
            }
            if (modelIdleTimeout.HasValue)
            {
                // Uses the default TimeSpan text, e.g. 90 minutes gives "01:30:00".
                ServiceArgs["TranslatorConfiguration:ModelIdleTimeout"] = $"{modelIdleTimeout}";
            }
            if (loadModelsOnStart.HasValue)
            {
                // A bool formats as "True" or "False".
                ServiceArgs["TranslatorConfiguration:LoadModelsOnStart"] = $"{loadModelsOnStart}";
            }

            PingTimeoutMilliseconds = pingTimeoutMilliseconds;
            StopTimeoutMilliseconds = stopTimeoutMilliseconds;
            StartTimeoutMilliseconds = startTimeoutMilliseconds;
        }

        /// <summary>
        /// Tries to start the local IPTranslator service. If it is already running, we only try to ping the running instance's named pipe.
        /// </summary>
        /// <returns>Returns true if the local instance was successfully started/pinged.</returns>
        public async Task<bool> TryStartLocalService()
        {
            // We already have a valid other instance running.
            if (await TranslatorClient.NamedPipe("IPTranslator.Service.TrayIconApp-2").TestConnection(PingTimeoutMilliseconds)) return true;

            // Existing instance of this class is running, close it.
            if (serviceProcess != null && !serviceProcess.HasExited)
            {
                // The stop result is ignored and a start is attempted regardless.
                await TryStopLocalService();
            }

            return await StartLocalService();
        }

        private async Task<bool> StartLocalService()
        {
            // Returns false without starting anything when the executable is missing.
            if (ServiceExecutablePath == null || File.Exists(ServiceExecutablePath) == false) return false;

            var startInfo = new ProcessStartInfo(ServiceExecutablePath);

            if (ServiceArgs != null)
            {
                // Fill service configuration entries as environment variables. Notice that those can then override 
                // the local "console-mode" appsettings.json that can be found at the same location as the service exe.
                foreach (var entry in ServiceArgs)
                {
                    // Configuration section separators ':' become "__" in environment variable
                    // names. For example, "TranslatorConfiguration:ModelIdleTimeout" becomes
                    // "TranslatorConfiguration__ModelIdleTimeout".
                    startInfo.EnvironmentVariables[entry.Key.Replace(":", "__")] = entry.Value;
                }
            }

            // Releases the handle of any earlier process before the field is replaced.
            serviceProcess?.Dispose();
            // Readiness is judged by the pipe answering within StartTimeoutMilliseconds, not by
            // the process having started.
            serviceProcess = Process.Start(startInfo);

            //Wait until the new local process instance is ready.
            return await TranslatorClient.NamedPipe("IPTranslator.Service.TrayIconApp-2").TestConnection(StartTimeoutMilliseconds);
        }

        /// <summary>
        /// Tries to restart the local IPTransator service by stopping the running instance of this class and starting it again.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> TryRestartLocalService()
        {
            if (serviceProcess != null && !serviceProcess.HasExited)
            {
                // Restart gives up if the old process did not exit within StopTimeoutMilliseconds.
                if (!await TryStopLocalService()) return false;
            }

            return await TryStartLocalService();
        }

        /// <summary>
        /// If the service process is running, stops the local translator service.
        /// Returns false if the service did not stop within the given timeout.
        /// </summary>
        private async Task<bool> TryStopLocalService()
        {
            // Kill runs synchronously. The wait runs on the thread pool so the caller's thread is
            // not blocked.
            if (serviceProcess != null && !serviceProcess.HasExited)
            {
                //Send kill signal to our local translator service process.
                serviceProcess.Kill();

                //Wait for it to stop or cancel after the timeout.
                var result = await Task.Run(() => serviceProcess.WaitForExit(StopTimeoutMilliseconds));
                // The handle is released and cleared even when the wait timed out, so a process
                // that is still exiting is no longer tracked.
                serviceProcess.Dispose();
                serviceProcess = null;
                return result;
            }
            // Returns false when nothing is running, so callers check HasExited first.
            return false;
        }

        /// <summary>
        /// Stops the local IPTranslator.Console.Host which is serving the named pipe interface to the serivce.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // The returned task is not awaited. Kill is issued before the call returns, while
                // the exit wait and disposal finish later.
                TryStopLocalService();
            }
            catch (Exception) { }
        }
    }
}
