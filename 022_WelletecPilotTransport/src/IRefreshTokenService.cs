using System.Threading.Tasks;

namespace Welletec.Pilot.Transport
{
    /// <summary>
    /// Exchanges a refresh token for a new token pair.
    /// </summary>
    public interface IRefreshTokenService
    {
        Task<RefreshTokenResult> RefreshTokenAsync(string refreshToken);
    }
}
