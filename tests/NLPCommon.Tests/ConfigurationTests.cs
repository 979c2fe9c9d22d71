/*
 * Checks that log files default to a logs folder beside the assembly. It also checks that the
 * Serilog__LogPath environment variable overrides this default, with {CurrentDirectory} expanding
 * to that same assembly folder.
 */
using System;
using System.IO;
using NLP.Utils;
using Xunit;

namespace NLPCommon.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void LogPathComesFromSettingsOrDefaultsBesideTheAssembly()
        {
            var directory = typeof(AssemblyExtensions).Assembly.GetDirectory();
            Assert.Equal(Path.GetDirectoryName(typeof(AssemblyExtensions).Assembly.Location), directory);
            Assert.Equal(Path.Combine(directory, "logs"), ConfigurationExtensions.Build().GetLogPath());

            Environment.SetEnvironmentVariable("Serilog__LogPath", "{CurrentDirectory}/custom-logs");
            try
            {
                Assert.Equal(directory + "/custom-logs", ConfigurationExtensions.Build().GetLogPath());
            }
            finally
            {
                // Cleared in finally so that later configuration builds in this process see the
                // default again.
                Environment.SetEnvironmentVariable("Serilog__LogPath", null);
            }
        }
    }
}
