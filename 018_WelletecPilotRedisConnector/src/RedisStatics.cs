/*
 * Splits a Redis connection string into the text without its password and, when a password exists,
 * an AES-encrypted copy of that password.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Welletec.Pilot.Common;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector
{
    [SuppressMessage("Microsoft.Performance", "CA1823")]
    public static class RedisStatics
    {
        public static RedisConnectionString GetRedisConnectionString(this string connectionString)
        {
            var res = CutPassword(connectionString, out var password);
            var rcs = new RedisConnectionString
            {
                ConnectionString = res
            };

            if (!String.IsNullOrEmpty(password))
                rcs.EncryptedPassword = AesEx.EncryptAes(password);
            return rcs;
        }

        private static string CutPassword(string connectionString, out string password)
        {
            // Rebuilds the string from the parsed options, so the result is the library's
            // normalized form, not the input text.
            var options = ConfigurationOptions.Parse(connectionString);
            password = options.Password;
            options.Password = null;
            return options.ToString();
        }
    }
}
