/*
 * Turns an OIDC bearer token into a security context for one login. FromBearerAsync validates the
 * token through the manager's token validator and reads the login from the claim named by the
 * configured OIDC server. The resulting context counts as accepted from the start. Later calls to
 * AcceptBearerAsync validate a new token and require it to map to the same login. Impersonate only
 * allows that same login.
 */
using System.Security.Claims;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Transport;
using Microsoft.IdentityModel.Tokens;

namespace Welletec.Pilot.Server.Auth;

// Security-контекст после проверки OIDC-токена. Имперсонация под другим
// логином не поддерживается.
internal class OidcSecurityContext : ISecurityContext
{
    private readonly string _login;

    /// <summary>
    /// The private constructor makes this the only way to get an instance, so every context holds a
    /// login taken from a token that passed validation.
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
    public bool IsAccepted => true;

    /// <summary>
    /// Plain string inequality, so the check is ordinal and case-sensitive: "Admin" and "admin"
    /// count as different users.
    /// </summary>
    public void Impersonate(IAuthUser user)
    {
        if (user.Login != _login)
            throw new PilotSecurityAccessDeniedException("OIDC Unable to impersonate user");
    }

    /// <summary>
    /// Checks a later token on the same context, for example one sent after a refresh. Validation
    /// or claim errors from the core method are thrown unchanged.
    /// </summary>
    public async Task AcceptBearerAsync(string bearerToken, IServerAdminManager manager)
    {
        var login = await AcceptBearerAsyncCoreAsync(bearerToken, manager);
        if (!string.IsNullOrEmpty(Login) && login != Login)
            throw new PilotSecurityAccessDeniedException("bearer token belongs to another user");
    }

    private static async Task<string> AcceptBearerAsyncCoreAsync(string bearerToken, IServerAdminManager manager)
    {
        if (string.IsNullOrEmpty(bearerToken))
            throw new PilotSecurityAccessDeniedException("no bearer token provided");

        // An invalid result is thrown as UnauthorizedAccessException, not
        // PilotSecurityAccessDeniedException, with the validator's message carried both outside
        // and in the inner exception.
        var res = await manager.TokenValidator.ValidateBearerAsync(bearerToken);
        if (!res.IsValid)
            throw new UnauthorizedAccessException(res.Exception.Message, new UnauthorizedException(res.Exception.Message));

        return FindLogin(res.ClaimsIdentity.Claims.ToList(), manager);
    }

    private static string FindLogin(IReadOnlyList<Claim> claims, IServerAdminManager manager)
    {
        // Without a configured login claim no token can be mapped to a user, so even a valid token
        // is rejected here.
        var oidc = manager.GetOidcServer();
        if (oidc == null || string.IsNullOrEmpty(oidc.LoginClaim))
            throw new PilotSecurityAccessDeniedException("OIDC LoginClaim is not configured");

        // Claim types are matched exactly, and if several claims share the type, the first one
        // wins.
        var loginClaim = claims.FirstOrDefault(x => x.Type == oidc.LoginClaim);
        if (loginClaim == null)
        {
            // The denial message lists every claim as "type:value", one per line, so the claim
            // name that should be configured can be read from the error.
            var claimsAsString = string.Join(Environment.NewLine, claims.Select(c => c.Type + ":" + c.Value)) ?? "";
            throw new PilotSecurityAccessDeniedException($"OIDC LoginClaim {oidc.LoginClaim} is not provided. Claims: {Environment.NewLine}{claimsAsString}");
        }

        return loginClaim.Value;
    }

    /// <summary>
    /// The context holds only a string, so there is nothing to release.
    /// </summary>
    public void Dispose()
    {
    }
}
