/*
 * Runs a client-side Kerberos handshake through the authentication API, exchanging SSPI tokens
 * until neither side asks to continue.
 */
using System;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using NSspi;
using NSspi.Credentials;
using NSspi.Contexts;

namespace Welletec.Pilot.LocalStorage
{
    static class AuthHelper
    {
        public static void HandshakeIfNeeded(IAuthenticationApi authenticationApi, ConnectionCredentials credentials)
        {
            // Only runs when Windows authentication is on and the password is empty; any non-empty
            // password skips it.
            if (!credentials.UseWindowsAuth || credentials.Password.Length > 0)
                return;
            // The server principal name becomes the SSPI target of the client context.
            string server = authenticationApi.GetServerPrincipleName();
            using (var userCreds = new ClientCurrentCredential("Kerberos"))
            using (var clientContext = new ClientContext(userCreds, server,
                     ContextAttrib.Delegate |
                     ContextAttrib.MutualAuth |
                     ContextAttrib.ReplayDetect |
                     ContextAttrib.SequenceDetect |
                     ContextAttrib.Confidentiality |
                     ContextAttrib.Connection |
                     ContextAttrib.AcceptIntegrity))
            {
                // The first Init has no server token and produces the opening client token.
                var status = clientContext.Init(null, out var token);

                //Loop for auth
                DAcceptTokenResult response;
                do
                {
                    response = authenticationApi.AcceptToken(token);

                    var serverToken = response.ServerToken;

                    // Stops once both the server reply and the last local status report
                    // completion.
                    if (!response.ContinueNeeded && status != SecurityStatus.ContinueNeeded)
                        return;

                    // Feeds the server's token back in to get the next client token and status.
                    status = clientContext.Init(serverToken, out token);
                } while (response.ContinueNeeded || status == SecurityStatus.ContinueNeeded);
            }
        }
    }
}
