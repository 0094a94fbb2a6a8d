/*
 * Builds Npgsql connection strings and converts them to and from PgConnectionString, which keeps
 * the password AES-encrypted apart from the rest. GetPgConnectionString strips and encrypts the
 * password; GetConnectionString(PgConnectionString) decrypts it and puts it back, so the two calls
 * round-trip a connection string.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Server.Core;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class ConnectionSettings
    {
        public const string DB_DEFAULT_NAME = "postgres";
        /// <summary>
        /// {1} and {2} are left empty: the user name and the password are set through the builder,
        /// which quotes them, and a missing password leaves no Password key.
        /// </summary>
        private static readonly string _connectionString = "Host={0};Username={1};{2}Database={3};Include Error Detail=true;Pooling={4};Connection Lifetime=0;Keepalive=3;";

        public static string GetConnectionString(string host, string userName, string password, string database, string pooling = "true")
        {
            // The user name and the password go through the builder instead of the template;
            // pooling is inserted as text, with "true" as the default.
            var builder = new NpgsqlConnectionStringBuilder(string.Format(_connectionString, host, string.Empty, string.Empty, database, pooling))
            {
                Username = userName
            };
            if (!string.IsNullOrEmpty(password))
            {
                builder.Password = password;
            }

            return builder.ToString();
        }

        public static PgConnectionString GetPgConnectionString(string connectionString)
        {
            // For example, "Host=h;Username=u;Password=p;Database=d" becomes the same string
            // without Password, with "p" encrypted alongside. An empty or missing password yields
            // an empty EncryptedPassword.
            var resultConnectionString = CutPassword(connectionString, out var password);
            return new PgConnectionString
            {
                ConnectionString = resultConnectionString,
                EncryptedPassword = string.IsNullOrEmpty(password) ? string.Empty : password.EncryptAes()
            };
        }

        public static string GetConnectionString(PgConnectionString pgConnectionString)
        {
            var builder = new NpgsqlConnectionStringBuilder(pgConnectionString.ConnectionString);
            // An empty EncryptedPassword leaves the string without a Password key rather than
            // decrypting an empty value.
            if (!string.IsNullOrEmpty(pgConnectionString.EncryptedPassword))
            {
                builder.Password = pgConnectionString.EncryptedPassword.DecryptAes();
            }

            return builder.ToString();
        }

        private static string CutPassword(string connectionString, out string password)
        {
            var builder = new NpgsqlConnectionStringBuilder(connectionString);
            password = builder.Password;
            // Setting Password to null removes the key from the builder's output.
            builder.Password = null;
            return builder.ToString();
        }
    }
}
