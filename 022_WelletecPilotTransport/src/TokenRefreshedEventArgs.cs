using System;

namespace Welletec.Pilot.Transport
{
    /// <summary>
    /// The token pair in use after a successful refresh.
    /// </summary>
    public class TokenRefreshedEventArgs : EventArgs
    {
        public TokenRefreshedEventArgs(string accessToken, string refreshToken)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
        }

        public string AccessToken { get; }

        public string RefreshToken { get; }
    }
}
