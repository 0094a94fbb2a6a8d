/*
 * When the stored connection settings enable OIDC, hands the stored tokens to the HTTP client and
 * writes each refreshed pair back to the store. If the settings are null or OIDC is off, the
 * client is left untouched.
 */
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.LocalStorage
{
    public static class HttpPilotClientExtensions
    {
        public static void AcceptConnectionSettingsStore(this HttpPilotClient client, IConnectionSettingsStore connectionSettingsStore)
        {
            if (connectionSettingsStore.ConnectionSettings?.UseOidc == true)
            {
                client.TokenRefreshed += (o, e) => connectionSettingsStore.Tokens = Tokens.Create(e.AccessToken,  e.RefreshToken);
                // With no stored tokens, Tokens.Empty is used, so the client is still given a
                // token pair.
                var tokens = connectionSettingsStore.Tokens ?? Tokens.Empty;
                var accessToken = tokens.AccessToken.ConvertToUnsecureString();
                var refreshToken = tokens.RefreshToken.ConvertToUnsecureString();
                client.SetTokens(accessToken, refreshToken);
            }
        }
    }
}
