/*
 * OpenID Connect provider settings: authority, client id, secret and scope, the claim holding the
 * login, switches for audience, issuer and signing key validation with their allowed lists, clock
 * skew, and import mappings.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Server.Core
{
    public interface IOidcServer
    {
        string Name { get; }
        string Authority { get; }
        string ClientId { get; }
        string ClientSecret { get; }
        string Scope { get; }
        string LoginClaim { get; }
        bool ValidateAudience { get; }
        List<string> ValidAudiences { get; }
        bool ValidateIssuer { get; }
        List<string> ValidIssuers { get; }
        bool ValidateIssuerSigningKey { get; }
        TimeSpan ClockSkew { get; }
        bool DisablePushedAuthorization { get; }
        IdpImportMappings ImportMappings { get; }
    }
}
