/*
 * Holds the add-in's connection settings and turns them into a translator client. ClientConfig is
 * loaded from JSON, or built with defaults when the file is missing, and written back as indented
 * JSON with its enums stored by name. ClientFactory keeps a reference to the same config object
 * and reads its properties only inside Create. A changed endpoint or authentication method
 * therefore applies to the next client created. The named-pipe endpoint ignores authentication;
 * the Web API endpoint picks its message handler from AuthenticationMethod.
 */
using System;
using System.IO;
using IPTranslator.Client;
using IPTranslator.Client.UI.AzureAD;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IPTranslator
{
    public enum TranslatorAuthenticationMethod
    {
        None,
        AzureAD_B2C,
        ApiKey
    }

    /// <summary>
    /// How the add-in reaches the translator service; read from and saved to a JSON file.
    /// </summary>
    public class ClientConfig
    {
        /// <summary>
        /// Stored as the enum member's name rather than its number, so the JSON stays readable and
        /// does not depend on member order.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public TranslatorClientType EndpointType { get; set; } = TranslatorClientType.WebApi;
        public string ServiceUrl { get; set; } = "https://translation-service.example";
        public string PipeName { get; set; } = "IPTranslator.Service.TrayIconApp-2";
        public string ApiKey { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public TranslatorAuthenticationMethod AuthenticationMethod { get; set; } = TranslatorAuthenticationMethod.AzureAD_B2C;

        public static ClientConfig Read(string path)
        {
            // A missing file gives a default config. An existing file is deserialized onto a new
            // object, so properties absent from the JSON keep the initializer values above.
            return File.Exists(path) ? JsonConvert.DeserializeObject<ClientConfig>(File.ReadAllText(path)) : new ClientConfig();
        }

        public void Write(string path)
        {
            // The folder is created first because WriteAllText fails when the directory does not
            // exist; CreateDirectory does nothing if it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }

    /// <summary>
    /// Creates the translator clients of the add-in from the client config: the Web API with the API key or the
    /// Azure AD B2C token, or the local service's named pipe.
    /// </summary>
    public class ClientFactory : TranslatorClientFactory
    {
        private readonly ClientConfig config;
        private readonly Func<AzureADAuth> getAzureADAuth;
        private readonly Func<IntPtr> getWindow;

        public ClientFactory(ClientConfig config, Func<AzureADAuth> getAzureADAuth, Func<IntPtr> getWindow)
        {
            this.config = config;
            this.getAzureADAuth = getAzureADAuth;
            this.getWindow = getWindow;
        }

        public override ITranslatorClient Create()
        {
            // The pipe endpoint takes no authentication handler, so it returns before the
            // authentication switch.
            if (config.EndpointType == TranslatorClientType.NamedPipe)
            {
                return TranslatorClient.NamedPipe(config.PipeName);
            }

            switch (config.AuthenticationMethod)
            {
                case TranslatorAuthenticationMethod.ApiKey:
                    return TranslatorClient.WebApi(config.ServiceUrl, new ApiKeyMessageHandler(config.ApiKey));
                case TranslatorAuthenticationMethod.AzureAD_B2C:
                    // The AzureADAuth object and the window handle are fetched only when this case
                    // is chosen, so the handle is that of the window active at creation time.
                    return TranslatorClient.WebApi(config.ServiceUrl, getAzureADAuth().GetHttpMessageHandler(getWindow()));
                default:
                    // None, or any value not handled above, gives a Web API client without a
                    // message handler.
                    return TranslatorClient.WebApi(config.ServiceUrl);
            }
        }
    }
}
