/*
 * Starts the add-in by reading the client config and registering it, the translator options and a
 * client factory in a service provider. It then creates the document manager that uses them. The
 * factory and the account commands share one config object. GetApiKey and RemoveApiKey therefore
 * change how the next client authenticates, and they save the file at once; the config is also
 * saved at shutdown. Azure AD sign-in state lives in one lazily created AzureADAuth, used by both
 * the factory and the sign-in commands.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using IPTranslator.Client;
using IPTranslator.Client.UI.AzureAD;
using Microsoft.Extensions.DependencyInjection;
using NLP.Utils;
using Serilog;
using Actions = IPTranslator.Contracts.Actions;

namespace IPTranslator
{
    public partial class ThisAddIn
    {
        /// <summary>
        /// Where the client config is kept: the setting ClientConfigPath (appsettings.json beside the add-in or the
        /// environment), else the product's folder in the local application data.
        /// </summary>
        internal static string ClientConfigPath =>
            ConfigurationExtensions.Build()["ClientConfigPath"] ?? Path.Combine(AzureADAuth.AppFolder, "ClientConfig.json");

        public IServiceProvider ServiceProvider { get; private set; }
        internal DocumentControllerManager DocumentControllerManager { get; private set; }

        /// <summary>
        /// Created on first need by GetAzureADAuth and then shared by sign-in, sign-out and the
        /// client factory.
        /// </summary>
        private AzureADAuth azureADAuth;

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // A missing file yields defaults, so startup works before any config has been saved.
            var clientConfig = ClientConfig.Read(ClientConfigPath);
            ServiceProvider = new ServiceCollection()
                .AddSingleton(clientConfig)
                .AddSingleton(new IPTranslator.Client.UI.TranslatorOptions())
                .AddSingleton<ITranslatorClientFactory>(new ClientFactory(clientConfig, GetAzureADAuth, () => new IntPtr(Application.ActiveWindow.Hwnd)))
                .BuildServiceProvider();
            DocumentControllerManager = new DocumentControllerManager(Application, ServiceProvider);
            Log.Information("IP.Translator started with {@EndpointType} endpoint.", clientConfig.EndpointType);
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            // Saves even an unchanged config, so the file exists after the first shutdown.
            SaveClientConfig();
        }

        internal ClientConfig GetClientConfig()
        {
            // Null before startup has built the service provider.
            return ServiceProvider?.GetService<ClientConfig>();
        }

        internal void SaveClientConfig()
        {
            // Does nothing when there is no config yet.
            GetClientConfig()?.Write(ClientConfigPath);
        }

        private AzureADAuth GetAzureADAuth()
        {
            return azureADAuth ??= new AzureADAuth(Log.Logger);
        }

        private ITranslatorClient CreateClient()
        {
            return ServiceProvider.GetRequiredService<ITranslatorClientFactory>().Create();
        }

        internal async Task SignIn()
        {
            // The token is acquired with Word's active window as parent; the ribbon then shows
            // what GetEmail reads from the result.
            var result = await GetAzureADAuth().AcquireToken(new IntPtr(Application.ActiveWindow.Hwnd));
            Globals.Ribbons.TranslatorRibbon.UpdateSignedInUser(result.GetEmail());
        }

        internal async Task SignOut()
        {
            await GetAzureADAuth().RemoveToken();
            Globals.Ribbons.TranslatorRibbon.UpdateSignedInUser(null);
        }

        internal async Task ViewUsage()
        {
            // A new client on each call, so the current config and credentials apply.
            var usage = await CreateClient().Usage(new Actions.Usage.Request());
            var report = usage.UsageReport;
            var text = $"Licence: {report.LicenseName} ({report.LicenseeName})\r\n" +
                       $"Since: {report.StartOfPeriod:d}\r\n" +
                       $"Words used: {report.WordsUsed}\r\n" +
                       $"Segments used: {report.SegmentsUsed}\r\n" +
                       $"Documents used: {report.DocumentsUsed} (remaining: {report.DocumentsRemaining})";
            MessageBox.Show(NativeWindow.FromHandle(new IntPtr(Application.ActiveWindow.Hwnd)), text, "Usage", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        internal async Task GetApiKey(int hwnd)
        {
            // The key is requested with the current authentication, and then it replaces that
            // authentication for every later client.
            var response = await CreateClient().GetApiKey(new Actions.GetApiKey.Request());
            var config = GetClientConfig();
            config.ApiKey = response.ApiKey;
            config.AuthenticationMethod = TranslatorAuthenticationMethod.ApiKey;
            SaveClientConfig();
        }

        internal Task RemoveApiKey(int hwnd)
        {
            var config = GetClientConfig();
            config.ApiKey = null;
            // Removing the key returns to Azure AD B2C sign-in, not to no authentication.
            config.AuthenticationMethod = TranslatorAuthenticationMethod.AzureAD_B2C;
            SaveClientConfig();
            return Task.CompletedTask;
        }

        private void InternalStartup()
        {
            this.Startup += new EventHandler(ThisAddIn_Startup);
            this.Shutdown += new EventHandler(ThisAddIn_Shutdown);
        }
    }
}
