/*
 * Finds the folder holding this assembly's file and uses it as the base for configuration and
 * logging. It loads layered JSON files and environment variables from there, and fills the
 * "{CurrentDirectory}" placeholder in the configured log path.
 */
using Microsoft.Extensions.Configuration;
using System.IO;

namespace NLP.Utils
{
    public static class AssemblyExtensions
    {
        public static string GetDirectory(this System.Reflection.Assembly assembly)
        {
            // CodeBase is a URI, so its path is percent-unescaped (for example %20 becomes a
            // space) before the directory name is taken.
            var uriBuilder = new System.UriBuilder(assembly.CodeBase);
            return Path.GetDirectoryName(System.Uri.UnescapeDataString(uriBuilder.Path));
        }

        public static string GetCurrentDirectory => typeof(AssemblyExtensions).Assembly.GetDirectory();
    }

    public static class ConfigurationExtensions
    {
        public static string GetLogPath(this IConfiguration configuration)
        {
            var logPath = configuration["Serilog:LogPath"];

            var currentDirectory = AssemblyExtensions.GetCurrentDirectory;

            if (string.IsNullOrEmpty(logPath))
            {
                // A missing or empty setting falls back to a "logs" folder beside the assembly.
                logPath = Path.Combine(currentDirectory, "logs");
            }
            else
            {
                logPath = logPath.Replace("{CurrentDirectory}", currentDirectory);
            }

            return logPath;
        }

        /// <summary>
        /// Later sources override earlier keys: the base file, then the environment file
        /// (Production when the variable is unset), then the machine file, then environment
        /// variables.
        /// </summary>
        public static IConfiguration Build() => new ConfigurationBuilder()
            .SetBasePath(AssemblyExtensions.GetCurrentDirectory)
            .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
            .AddJsonFile($"appsettings.{System.Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Production"}.json", optional: true)
            .AddJsonFile($"appsettings.{System.Environment.MachineName}.json", optional: true)
            .AddEnvironmentVariables()
            .Build();
    }
}
