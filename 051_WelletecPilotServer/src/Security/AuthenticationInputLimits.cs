/*
 * Checks a login against the server-wide length limit that is current at the time of the call.
 */
using System;

namespace Welletec.Pilot.Server.Security
{
    static class AuthenticationInputLimits
    {
        public static int MaxLoginLength => Welletec.Pilot.Server.Core.ServerInputLimits.Current.MaxLoginLength;

        public static void ValidateLogin(string login)
        {
            // A null login passes, and length counts UTF-16 code units, so with a limit of 64 a
            // 65-character login throws.
            if (login != null && login.Length > MaxLoginLength)
                throw new ArgumentException(
                    $"Login exceeds the maximum length of {MaxLoginLength} UTF-16 code units.",
                    nameof(login));
        }
    }
}
