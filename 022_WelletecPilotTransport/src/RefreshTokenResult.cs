namespace Welletec.Pilot.Transport
{
    /// <summary>
    /// Result from the refresh token service. It is treated as failed when IsError is set or
    /// AccessToken is empty.
    /// </summary>
    public class RefreshTokenResult
    {
        /// <summary>
        /// Признак ошибки.
        /// </summary>
        public bool IsError { get; set; }

        /// <summary>
        /// Полученный access token.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// Полученный refresh token.
        /// </summary>
        public string RefreshToken { get; set; }
    }
}
