/*
 * Splits a Redis connection string into a password-free string and an AES-encrypted password, the
 * form RedisManagerFactory reads back. It parses the string with StackExchange.Redis
 * ConfigurationOptions, clears the password, and renders the rest again.
 */
using Welletec.Pilot.Common;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector
{
    public class RedisStatics
    {
        public static RedisConnectionString GetRedisConnectionString(string connectionString)
        {
            var connectionStringWithoutPassword = CutPassword(connectionString, out var password);
            var redisConnectionString = new RedisConnectionString { ConnectionString = connectionStringWithoutPassword };

            // With no password, EncryptedPassword is left unset, and the factory then connects
            // without one.
            if (!string.IsNullOrEmpty(password))
            {
                redisConnectionString.EncryptedPassword = AesEx.EncryptAes(password);
            }

            return redisConnectionString;
        }

        private static string CutPassword(string connectionString, out string password)
        {
            var configuration = ConfigurationOptions.Parse(connectionString);
            password = configuration.Password;

            configuration.Password = null;

            // The result is rendered from the parsed options, so its order and formatting can
            // differ from the input string.
            return configuration.ToString();
        }
    }
}
