/*
 * Checks JWT bearer tokens against one configured OIDC provider. The first call fetches the
 * provider's discovery document over HTTPS and caches the issuer and signing keys in fields, and
 * later calls reuse them. Each call then builds TokenValidationParameters from the server settings
 * and the cached values and hands them to JwtSecurityTokenHandler.
 */
using System.Collections.Generic;
using System.Net.Http;
using Duende.IdentityModel.Client;
using Microsoft.IdentityModel.Tokens;
using Welletec.Pilot.Server.Core;
using System.IdentityModel.Tokens.Jwt;

namespace Welletec.Pilot.Server.Auth;

public class TokenValidator : Core.ITokenValidator
{
    private readonly IOidcServer _server;
    /// <summary>
    /// The issuer and keys are filled together by EnsureDiscoveryInformationAsync. An empty issuer
    /// means discovery has to run again.
    /// </summary>
    private string _issuer;
    private ICollection<SecurityKey> _securityKeys;
    private readonly JwtSecurityTokenHandler _tokenHandler = new JwtSecurityTokenHandler();

    public TokenValidator(IOidcServer server)
    {
        _server = server;
    }

    public async Task<TokenValidationResult> ValidateBearerAsync(string bearerToken)
    {
        await EnsureDiscoveryInformationAsync();
        var validationParameters = new TokenValidationParameters
        {
            ValidateIssuer = _server.ValidateIssuer,
            ValidIssuers = _server.ValidIssuers ?? new List<string>{_issuer},
            
            ValidateAudience = _server.ValidateAudience,
            ValidAudiences = _server.ValidAudiences ?? new List<string>{_server.ClientId},
            
            ValidateIssuerSigningKey = _server.ValidateIssuerSigningKey,
            IssuerSigningKeys = _securityKeys,
            
            ValidateLifetime = true,
            ClockSkew = _server.ClockSkew
        };

        return await _tokenHandler.ValidateTokenAsync(bearerToken, validationParameters);
    }

    private async Task EnsureDiscoveryInformationAsync()
    {
        if (_server == null)
            throw new UnauthorizedAccessException($"OIDC server is not configured");

        // The early return only fires when the discovered issuer is non-empty. If discovery yields
        // no issuer, the document is fetched again on every call.
        if (!string.IsNullOrEmpty(_issuer))
            return;
            
        using (var client = new HttpClient())
        {
            var discoveryRequest = new DiscoveryDocumentRequest
            {
                Address = _server.Authority,
                Policy =
                {
                    RequireHttps = true
                }
            };

            var discoveryResponse = await client.GetDiscoveryDocumentAsync(discoveryRequest);
            _issuer = discoveryResponse.Issuer;
            if (discoveryResponse.KeySet?.RawData == null)
            {
                // Without a key set, the key collection is empty, so when ValidateIssuerSigningKey
                // is on, no signature has a key to match.
                _securityKeys = Array.Empty<SecurityKey>();
                return;
            }

            var jwks = new JsonWebKeySet(discoveryResponse.KeySet.RawData);
            // GetSigningKeys keeps only the keys from the JWKS that can verify signatures.
            _securityKeys = jwks.GetSigningKeys();
        }
    }
}
