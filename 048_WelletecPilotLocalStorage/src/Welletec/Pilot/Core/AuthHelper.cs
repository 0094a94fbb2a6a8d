/*
 * Performs a Negotiate SSPI handshake with the server only when Windows authentication is selected
 * and no password is given. A client context built from the current Windows credentials produces
 * the first token without server input. Each token is sent through AcceptTokenAsync, and the
 * server's reply token is fed back into the context until the server reports that no further round
 * is needed.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using NSspi.Contexts;
using NSspi.Credentials;

namespace Welletec.Pilot.Core
{
    static class AuthHelper
    {
        public static async Task SspiHandshakeIfNeededAsync(IAuthenticationAsyncApi authenticationApi,
            ConnectionCredentials credentials)
        {
            if (credentials.UseWindowsAuth && credentials.Password.Length == 0)
            {
                using (var creds = new ClientCurrentCredential("Negotiate"))
                using (var context = new ClientContext(creds, string.Empty,
                    ContextAttrib.Delegate |
                    ContextAttrib.MutualAuth |
                    ContextAttrib.ReplayDetect |
                    ContextAttrib.SequenceDetect |
                    ContextAttrib.Confidentiality |
                    ContextAttrib.InitIntegrity))
                {
                    var clientStatus = context.Init(null, out var clientToken);
                    while (true)
                    {
                        var serverResult = await authenticationApi.AcceptTokenAsync(clientToken);
                        var serverToken = serverResult.ServerToken;

                        // The server token from the final round is not passed back to the context.
                        if (!serverResult.ContinueNeeded) break;

                        clientStatus = context.Init(serverToken, out clientToken);
                    }
                }
            }
        }
    }
}
