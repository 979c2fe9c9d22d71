using IPTranslator.Contracts;
using IPTranslator.Contracts.Envelope;
using IPTranslator.Contracts.GeneralModels;
using Newtonsoft.Json;
using System;
using System.IO.Pipes;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace IPTranslator.Client
{
    /// <summary>
    /// Class responsible for handling the communication with the IPTranslator desktop app.
    /// </summary>
    public class NamedPipeRequestHandler : IRequestHandler
    {
        public string PipeName { get; }

        public bool IsReady { get; private set; }

        public NamedPipeRequestHandler(string pipeName = "IPTranslator.Service.TrayIconApp-2")
        {
            // A null name falls back to the same pipe name that LocalTranslatorService pings.
            PipeName = pipeName ?? "IPTranslator.Service.TrayIconApp-2";
            IsReady = false;
        }

        /// <inheritdoc />
        public async Task<Response> Send(Request requestEnvelope, CancellationToken cancel)
        {
            var serializedEnvelope = JsonConvert.SerializeObject(requestEnvelope);
            var jsonResponse = await SendJsonRequest(serializedEnvelope, cancel);
            // A serialization or pipe failure propagates to the caller after IsReady has been
            // reset.
            return JsonConvert.DeserializeObject<Response>(jsonResponse);
        }

        /// <summary>
        /// Sends actual text as specified by <paramref name="jsonRequest"/> to the pipe required by this class.
        /// </summary>
        /// <param name="jsonRequest">Text that shall be sent. Is not modified in anyway before being send.</param>
        /// <param name="cancel">Task that cancel the [async] calling the method.</param>
        /// <returns>Result from pipe (supposed to be json as respons from TTIService).</returns>
        public async Task<string> SendJsonRequest(string jsonRequest, CancellationToken cancel = default(CancellationToken))
        {
            try
            {
                return await SendInternal(jsonRequest, cancel);
            }
            catch (Exception)
            {
                // Any failure, including cancellation, clears IsReady before rethrowing.
                IsReady = false;
                throw;
            }
        }

        private async Task<string> SendInternal(string jsonRequest, CancellationToken cancel)
        {
            // Opens a new connection for every request on the local machine ("."). It is disposed
            // after the reply has been read.
            using (var pipeClient = new NamedPipeClientStream(
                 ".", PipeName, PipeDirection.InOut, PipeOptions.None,
                 TokenImpersonationLevel.None))
            {
                await pipeClient.ConnectAsync(cancel);

                if (!pipeClient.IsConnected) throw new OperationCanceledException(cancel);

                // Afterwards, only on Windows, WaitForPipeDrain blocks until the server has read
                // the whole message, because other platforms do not support it.
                await BinaryMessageHelper.WriteMessageAsync(pipeClient, jsonRequest, cancel);

                // Wait for TTI service to stop reading, process request, and wait for us to respond ...
                if (Environment.OSVersion.Platform == PlatformID.Win32NT) pipeClient.WaitForPipeDrain();

                return await BinaryMessageHelper.ReadMessageAsync(pipeClient, cancel);
            }
        }
    }
}
