/*
 * Rejects login strings longer than the configured server limit, which is read from
 * ServerInputLimits.Current on each access rather than fixed at startup.
 */
using System;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.Security
{
    /// <summary>Validates login strings at every server authentication boundary.</summary>
    internal static class AuthenticationInputLimits
    {
        public static int MaxLoginLength => ServerInputLimits.Current.MaxLoginLength;
        public static void ValidateLogin(string login)
        {
            // A null login passes this check. Length counts UTF-16 code units, so a character
            // outside the Basic Multilingual Plane uses two of the limit.
            if (login != null && login.Length > MaxLoginLength)
                throw new ArgumentException($"Login exceeds the maximum length of {MaxLoginLength} UTF-16 code units.", nameof(login));
        }
    }
}
