/*
 * Validates a bearer token and returns the Microsoft.IdentityModel validation result.
 */
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;

namespace Welletec.Pilot.Server
{
    public interface ITokenValidator
    {
        Task<TokenValidationResult> ValidateBearerAsync(string bearerToken);
    }
}
