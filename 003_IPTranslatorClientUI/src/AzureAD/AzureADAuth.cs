/*
 * Gets bearer tokens for an Azure AD B2C sign-up/sign-in policy through MSAL and attaches them to
 * outgoing HTTP requests. The constructor builds the public client application and links its user
 * token cache to a file under the local application data folder, so signed-in accounts persist
 * between runs. AcquireToken tries the cache silently first and opens an interactive sign-in
 * window only when MSAL reports that user interaction is needed. The nested handler calls
 * AcquireToken before every request it sends. AzureADAuthUtils reads the first email claim from a
 * result's ID token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensions.Msal;
using Newtonsoft.Json.Linq;
using Serilog;

namespace IPTranslator.Client.UI.AzureAD
{
    public class AzureADAuth
    {
        public const string ProductName = "IP.Translator 2";

        public static string AppFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ProductName);

        public const string Tenant = "b2c-tenant.example";
        public const string AzureAdB2CHostname = "b2c-login.example";
        public const string ClientId = "YOUR_CLIENT_ID";
        public const string PolicySignUpSignIn = "B2C_1_susi2";
        public const string PolicyEditProfile = "B2C_1_pe";
        public const string PolicyResetPassword = "B2C_1_pr";

        public static readonly IReadOnlyList<string> ApiScopes = new[] { "https://b2c-tenant.example/nmt-service-api/user_impersonation", "https://b2c-tenant.example/nmt-service-api/nmt.request" };

        public string AuthorityBase => $"https://{AzureAdB2CHostname}/tfp/{Tenant}/";
        public string AuthoritySignUpSignIn => $"{AuthorityBase}{PolicySignUpSignIn}";
        public string AuthorityEditProfile => $"{AuthorityBase}{PolicyEditProfile}";
        public string AuthorityResetPassword => $"{AuthorityBase}{PolicyResetPassword}";

        /// <summary>
        /// Assigned once in the constructor and shared by every token call and by the handler
        /// returned from GetHttpMessageHandler.
        /// </summary>
        public IPublicClientApplication PublicClientApp;

        /// <summary>
        /// The window handle is passed on to parent the interactive sign-in prompt whenever a
        /// request needs one.
        /// </summary>
        public DelegatingHandler GetHttpMessageHandler(IntPtr window)
        {
            return new AuthenticatedHttpMessageHandler(this, window);
        }
        
        public class AuthenticatedHttpMessageHandler : DelegatingHandler
        {
            public AzureADAuth AzureADAuth { get; }
            public IntPtr Window { get; }
            /// <summary>
            /// A new HttpClientHandler is the inner handler, so this handler ends its own pipeline
            /// and needs no further inner handler.
            /// </summary>
            public AuthenticatedHttpMessageHandler(AzureADAuth azureADAuth, IntPtr window) : base(new HttpClientHandler())
            {
                AzureADAuth = azureADAuth;
                Window = window;
            }

            /// <summary>
            /// A token is fetched for every request, usually silently from the cache; a failed
            /// acquisition throws here, and the request is never sent.
            /// </summary>
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var result = await AzureADAuth.AcquireToken(Window);
            
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", result.AccessToken);
                return await base.SendAsync(request, cancellationToken);
            }
        }

        public ILogger Logger { get; }

        public AzureADAuth(ILogger logger)
        {
            ServicePointManager.SecurityProtocol = TlsVersion.Current;

            // Uses the given logger, then the global Serilog logger, then a new logger built from
            // an empty configuration.
            Logger = logger ?? Serilog.Log.Logger ?? new LoggerConfiguration().CreateLogger();

            string cacheDir = Path.Combine(AppFolder, "cache");
            string cacheFileName = "token";
            // The cache folder must exist before the cache storage is built on it.
            Directory.CreateDirectory(cacheDir);
            var storageProperties = new StorageCreationPropertiesBuilder(cacheFileName, cacheDir).Build();

            PublicClientApp = PublicClientApplicationBuilder.Create(ClientId)
                .WithB2CAuthority(AuthoritySignUpSignIn)
                .WithLogging(HandleLog, LogLevel.Verbose, enablePiiLogging: false, enableDefaultPlatformLogging: null)
                .Build();

            // Waits synchronously on the async cache helper, so the constructor blocks until the
            // cache is ready.
            var cacheHelper = MsalCacheHelper.CreateAsync(storageProperties).Result;

            // This hooks up the cross-platform cache into MSAL
            cacheHelper.RegisterCache(PublicClientApp.UserTokenCache);
        }

        public async Task RemoveToken()
        {
            // Removes only the accounts that match the sign-up/sign-in policy, leaving any others
            // in the cache.
            var accounts = GetAccountsByPolicy(await PublicClientApp.GetAccountsAsync(), PolicySignUpSignIn);

            foreach (var account in accounts)
            {
                await PublicClientApp.RemoveAsync(account);
            }
        }
        
        public async Task<AuthenticationResult> AcquireToken(IntPtr window)
        {
            try
            {
                ServicePointManager.SecurityProtocol = TlsVersion.Current;

                var accounts = await PublicClientApp.GetAccountsAsync();
                // Uses the first cached account for the sign-up/sign-in policy, or null when none
                // matches.
                return await PublicClientApp.AcquireTokenSilent(ApiScopes, GetAccountByPolicy(accounts, PolicySignUpSignIn)).ExecuteAsync();
            }
            catch (MsalUiRequiredException)
            {
                // Only this exception type leads to interactive sign-in; every other failure goes
                // to the next handler.
                return await AcquireTokenInteractive(window);
            }
            catch (Exception ex)
            {
                // Any other failure clears this policy's cached accounts so the next call starts
                // fresh; an error during removal is ignored so the original exception is still
                // reported.
                try
                {
                    await RemoveToken();
                }
                catch (Exception)
                {
                }

                throw new Exception($"Failed to acquire token. {Environment.NewLine}{ex}");
            }
        }

        private async Task<AuthenticationResult> AcquireTokenInteractive(IntPtr window)
        {
            try
            {
                ServicePointManager.SecurityProtocol = TlsVersion.Current;
                return await PublicClientApp.AcquireTokenInteractive(ApiScopes).WithParentActivityOrWindow(window).ExecuteAsync();
            }
            catch (MsalException ex)
            {
                // The match is made on the message text; when it contains that code, sign-in is
                // retried against the reset-password authority with an account-selection prompt.
                if (ex.Message.Contains("AADB2C90118"))
                {
                    try
                    {
                        return await PublicClientApp.AcquireTokenInteractive(ApiScopes).WithParentActivityOrWindow(window).WithPrompt(Prompt.SelectAccount).WithB2CAuthority(AuthorityResetPassword).ExecuteAsync();
                    }
                    catch (Exception ex2)
                    {
                        Logger.Error(ex2, "Failed to change password.");
                        throw new Exception("Failed to reset password." + Environment.NewLine + ex2.Message);
                    }
                }

                // Other MSAL errors, and a retry that failed, are logged and rethrown with only
                // the message text.
                Logger.Error(ex, "Failed to acquire token interactively.");
                throw new Exception("Failed to sign in." + Environment.NewLine + ex.Message);
            }
            catch(Exception ex)
            {
                Logger.Error(ex, "Failed to acquire token interactively.");
                throw new Exception("Failed to sign in." + Environment.NewLine + ex.Message);
            }
        }

        private IEnumerable<IAccount> GetAccountsByPolicy(IEnumerable<IAccount> accounts, string policy)
        {
            foreach (var account in accounts)
            {
                // The object id is cut at its first dot and compared case-sensitively with the
                // lowercased policy, so an id of "1234-b2c_1_susi2" matches policy "B2C_1_susi2".
                if (account.HomeAccountId.ObjectId.Split('.')[0].EndsWith(policy.ToLower())) yield return account;
            }
        }

        private IAccount GetAccountByPolicy(IEnumerable<IAccount> accounts, string policy)
        {
            return GetAccountsByPolicy(accounts, policy).FirstOrDefault();
        }

        private void HandleLog(LogLevel level, string message, bool containsPii)
        {
            // Messages flagged as holding personal data are dropped before they reach the logger.
            if (containsPii) return;

            // MSAL's verbose messages are logged at debug level, and levels not listed here are
            // not logged at all.
            switch (level)
            {
                case LogLevel.Error:
                    Logger.Error("AzureADAuth: {@Message}", message);
                    break;
                case LogLevel.Warning:
                    Logger.Warning("AzureADAuth: {@Message}", message);
                    break;
                case LogLevel.Info:
                    Logger.Information("AzureADAuth: {@Message}", message);
                    break;
                case LogLevel.Verbose:
                    Logger.Debug("AzureADAuth: {@Message}", message);
                    break;
            }
        }
    }

    public static class AzureADAuthUtils
    {
        /// <summary>
        /// Returns null when the result is null or has no "emails" array; otherwise returns the
        /// array's first entry.
        /// </summary>
        public static string GetEmail(this AuthenticationResult authResult)
        {
            if (authResult != null)
            {
                var result = ParseIdToken(authResult.IdToken);
                return (result["emails"] as JArray)?[0].ToString();
            }

            return null;
        }

        internal static JObject ParseIdToken(string idToken)
        {
            // Takes the second dot-separated part of the JWT, which is its claims payload.
            idToken = idToken.Split('.')[1];
            idToken = Base64UrlDecode(idToken);

            return JObject.Parse(idToken);
        }

        internal static string Base64UrlDecode(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            // Pads to a multiple of four, so a length of 10 gives (4 - 2) % 4 = 2 '=' characters,
            // and a length of 8 gives none.
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            var byteArray = Convert.FromBase64String(s);

            return System.Text.Encoding.UTF8.GetString(byteArray);
        }
    }
}
