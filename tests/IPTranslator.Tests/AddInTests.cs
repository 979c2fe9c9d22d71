/*
 * The tests build the Word add-in on a new Word application and check the services and ribbon
 * state it sets up, and save and read a client configuration through a file. The first test writes
 * an API-key configuration to a temporary file and names it in an environment variable. It then
 * builds ThisAddIn with a service provider that holds the Word application, starts it, raises the
 * ribbon's Load and asserts on the result. The second test saves and reads back a ClientConfig,
 * then creates a client from what was read.
 */
using System;
using System.IO;
using System.Linq;
using IPTranslator;
using IPTranslator.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Office.Tools.Word;
using Xunit;
using Word = Microsoft.Office.Interop.Word;

namespace IPTranslator.Tests
{
    public class AddInTests
    {
        [Fact]
        public void AddInStartsAndLoadedRibbonShowsTranslationModeOff()
        {
            // the add-in's Globals are set once a process: the start runs in an application domain of its own
            var domain = AppDomain.CreateDomain("AddIn", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // StartAddIn is static, so no part of the test object has to be carried into the
                // new domain.
                domain.DoCallBack(StartAddIn);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void StartAddIn()
        {
            var configPath = Path.Combine(Path.GetTempPath(), $"client-config-{Guid.NewGuid():N}.json");
            new ClientConfig { AuthenticationMethod = TranslatorAuthenticationMethod.ApiKey, ApiKey = "key" }.Write(configPath);
            // The add-in must read its client configuration from this variable, because the API
            // key asserted below is the one written here.
            Environment.SetEnvironmentVariable("ClientConfigPath", configPath);
            var word = new Word.Application();
            word.Documents.Add();

            // The Word application is registered as a singleton, so the add-in must take that same
            // instance as its Application.
            var addIn = new ThisAddIn(new ApplicationFactory(), new ServiceCollection().AddSingleton(word).BuildServiceProvider());
            addIn.Start();
            var ribbon = Globals.Ribbons.TranslatorRibbon;
            ribbon.RaiseLoad();

            Assert.Same(word, addIn.Application);
            Assert.Equal("key", addIn.ServiceProvider.GetRequiredService<ClientConfig>().ApiKey);
            Assert.IsType<TranslatorClient>(addIn.ServiceProvider.GetRequiredService<ITranslatorClientFactory>().Create());
            // With API-key authentication and translation mode off, every document command and the
            // model gallery are disabled, sign-in is disabled and only removing the key is
            // enabled.
            Assert.False(ribbon.translationModeToggleButton2.Checked);
            Assert.True(ribbon.translationModeToggleButton2.Enabled);
            Assert.NotNull(ribbon.translationModeToggleButton2.Image);
            Assert.All(new[] { ribbon.prepareButton, ribbon.finalizeButton, ribbon.makeSegmentButton, ribbon.exportXmlButton, ribbon.importCsvButton, ribbon.approveMachineTranslationButton },
                b => Assert.False(b.Enabled));
            Assert.False(ribbon.modelGallery.Enabled);
            Assert.False(ribbon.signInButton.Enabled);
            Assert.True(ribbon.removeApiKeyButton.Enabled);
            Assert.Contains(ribbon.exportXmlButton, ribbon.groupIPTranslatorAdvanced.Items);
            Assert.Equal(DocumentState.Empty, addIn.DocumentControllerManager.State);
        }

        [Fact]
        public void ClientConfigSurvivesSaveAndRead()
        {
            var path = Path.Combine(Path.GetTempPath(), $"config-{Guid.NewGuid():N}", "ClientConfig.json");
            var config = new ClientConfig { EndpointType = TranslatorClientType.NamedPipe, ServiceUrl = "http://127.0.0.1:5080/", PipeName = "pipe", ApiKey = "secret", AuthenticationMethod = TranslatorAuthenticationMethod.ApiKey };

            config.Write(path);
            var read = ClientConfig.Read(path);

            Assert.Equal((TranslatorClientType.NamedPipe, "http://127.0.0.1:5080/", "pipe", "secret", TranslatorAuthenticationMethod.ApiKey),
                (read.EndpointType, read.ServiceUrl, read.PipeName, read.ApiKey, read.AuthenticationMethod));
            // A path with no file behind it gives a default configuration whose authentication
            // method is AzureAD_B2C, not an exception.
            Assert.Equal(TranslatorAuthenticationMethod.AzureAD_B2C, ClientConfig.Read(path + ".missing").AuthenticationMethod);
            Assert.IsType<NamedPipeRequestHandler>(((TranslatorClient)new ClientFactory(read, null, null).Create()).RequestHandler);
        }
    }
}
