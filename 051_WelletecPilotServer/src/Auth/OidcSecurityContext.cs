/*
 * Turns an OIDC bearer token into a security context bound to one login. FromBearerAsync asks the
 * manager's token validator to check the token, then takes the login from the claim named by the
 * configured OIDC server's LoginClaim. TokenValidator fetches the authority's discovery document
 * on first use and keeps the issuer and signing keys in fields. It then builds fresh validation
 * parameters on each call, with token lifetime always checked. Once created, the context stays
 * fixed to that login: impersonation, or a later token, for any other login is refused.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Transport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Auth
{
    internal class OidcSecurityContext : ISecurityContext
    {
        /// <summary>
        /// Set once in the constructor from the login claim of the first validated token.
        /// Impersonate and AcceptBearerAsync compare against it.
        /// </summary>
        private readonly string _login;

        /// <summary>
        /// The constructor is private, so this is the only way to get an instance. A bad token
        /// throws here instead of producing an unaccepted context.
        /// </summary>
        public static async Task<OidcSecurityContext> FromBearerAsync(string bearerToken, IServerAdminManager manager)
        {
            var login = await AcceptBearerAsyncCoreAsync(bearerToken, manager);
            return new OidcSecurityContext(login);
        }

        private OidcSecurityContext(string login)
        {
            _login = login;
        }

        public string Login => _login;
        /// <summary>
        /// Always true, because an instance exists only after a token has passed validation and
        /// claim lookup.
        /// </summary>
        public bool IsAccepted => true;

        /// <summary>
        /// Does not switch identity. It only checks that the requested user's login equals the
        /// token's login, using case-sensitive string equality.
        /// </summary>
        public void Impersonate(IAuthUser user)
        {
            if (user.Login != _login) throw new PilotSecurityAccessDeniedException("OIDC Unable to impersonate user");
        }

        /// <summary>
        /// Validates a later token against an existing context. The new login is used only for the
        /// comparison, so the context stays bound to its first login. If the stored login is empty,
        /// any valid token is accepted.
        /// </summary>
        public async Task AcceptBearerAsync(string bearerToken, IServerAdminManager manager)
        {
            var login = await AcceptBearerAsyncCoreAsync(bearerToken, manager);

            if (!string.IsNullOrEmpty(Login) && login != Login) throw new PilotSecurityAccessDeniedException("bearer token belongs to another user");
        }

        private static async Task<string> AcceptBearerAsyncCoreAsync(string bearerToken, IServerAdminManager manager)
        {
            // Null or empty tokens are rejected before any discovery or network call.
            if (string.IsNullOrEmpty(bearerToken)) throw new PilotSecurityAccessDeniedException("no bearer token provided");

            var validationResult = await manager.TokenValidator.ValidateBearerAsync(bearerToken);
            // A failed validation raises UnauthorizedAccessException, a different type from the
            // access-denied exceptions thrown for a missing token or a missing claim.
            if (!validationResult.IsValid) throw new UnauthorizedAccessException(validationResult.Exception.Message, new UnauthorizedException(validationResult.Exception.Message));

            return FindLogin(validationResult.ClaimsIdentity.Claims.ToList(), manager);
        }

        /// <summary>
        /// Takes the first claim whose type equals the configured LoginClaim exactly. If several
        /// claims share that type, the later ones are ignored.
        /// </summary>
        private static string FindLogin(IReadOnlyList<System.Security.Claims.Claim> claims, IServerAdminManager manager)
        {
            var oidc = manager.GetOidcServer();
            if (oidc == null || string.IsNullOrEmpty(oidc.LoginClaim)) throw new PilotSecurityAccessDeniedException("OIDC LoginClaim is not configured");

            var claim = claims.FirstOrDefault(x => x.Type == oidc.LoginClaim);
            if (claim == null)
            {
                // The error message lists every claim as type:value on its own line, which shows
                // which claim types the token did carry.
                var claimValues = string.Join(Environment.NewLine, claims.Select(c => c.Type + ":" + c.Value)) ?? "";
                throw new PilotSecurityAccessDeniedException($"OIDC LoginClaim {oidc.LoginClaim} is not provided. Claims: {Environment.NewLine}{claimValues}");
            }
            return claim.Value;
        }

        public void Dispose()
        {
        }
    }

    public class TokenValidator : ITokenValidator
    {
        private readonly IOidcServer _server;
        private string _issuer;
        private ICollection<Microsoft.IdentityModel.Tokens.SecurityKey> _securityKeys;
        private readonly System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler _tokenHandler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();

        public TokenValidator(IOidcServer server)
        {
            _server = server;
        }

        public async Task<Microsoft.IdentityModel.Tokens.TokenValidationResult> ValidateBearerAsync(string bearerToken)
        {
            // Discovery has to run first, because _issuer and _securityKeys feed straight into the
            // parameters below.
            await EnsureDiscoveryInformationAsync();

            var validationParameters = new Microsoft.IdentityModel.Tokens.TokenValidationParameters
            {
                ValidateIssuer = _server.ValidateIssuer,
                ValidIssuers = _server.ValidIssuers ?? new List<string>() { _issuer },
                ValidateAudience = _server.ValidateAudience,
                ValidAudiences = _server.ValidAudiences ?? new List<string> { _server.ClientId },
                ValidateIssuerSigningKey = _server.ValidateIssuerSigningKey,
                IssuerSigningKeys = _securityKeys,
                ValidateLifetime = true,
                ClockSkew = _server.ClockSkew
            };

            return await _tokenHandler.ValidateTokenAsync(bearerToken, validationParameters);
        }

        private async Task EnsureDiscoveryInformationAsync()
        {
            if (_server == null) throw new UnauthorizedAccessException("OIDC server is not configured");
            // A non-empty issuer marks discovery as done, so later calls skip the HTTP request. If
            // discovery returns no issuer, the request is repeated on every call.
            if (!string.IsNullOrEmpty(_issuer)) return;

            using (var client = new System.Net.Http.HttpClient())
            {

                var request = new Duende.IdentityModel.Client.DiscoveryDocumentRequest
                {
                    Address = _server.Authority
                };
                request.Policy.RequireHttps = Uri.TryCreate(_server.Authority, UriKind.Absolute, out var authorityUri)
                    && authorityUri.Scheme == Uri.UriSchemeHttps;
                var discovery = await Duende.IdentityModel.Client.HttpClientDiscoveryExtensions.GetDiscoveryDocumentAsync(client, request, new System.Threading.CancellationToken());
                _issuer = discovery.Issuer;

                // Without a key set the key list is empty, so signing-key validation has no keys
                // to match.
                if (discovery.KeySet?.RawData == null)
                {
                    _securityKeys = Array.Empty<Microsoft.IdentityModel.Tokens.SecurityKey>();
                }
                else
                {
                    var keyset = new Microsoft.IdentityModel.Tokens.JsonWebKeySet(discovery.KeySet.RawData);
                    _securityKeys = keyset.GetSigningKeys();
                }
            }
        }
    }
}
