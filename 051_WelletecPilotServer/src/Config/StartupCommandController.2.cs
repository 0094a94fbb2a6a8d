/*
 * Turns command-line arguments of the form key=value into a ServerStartupParameters and validates
 * the result for the scaled server. Each argument is split at its first '=', the key is
 * lowercased, a brace-wrapped value is unwrapped, and the key is matched against
 * StartupCommandNames. Arguments without '=' or with an unknown key are ignored, and a key given
 * twice keeps its last value. Malformed numbers, booleans, paths or auth modes throw during
 * parsing. ValidateStartParamScale is a separate step run on the parsed result; any missing or
 * inconsistent setting makes it throw PilotServerException.
 */
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PostgresConnector;
using Npgsql;
using System;
using System.Globalization;
using System.IO;

namespace Welletec.Pilot.Server.Config
{
    public class StartupCommandController
    {
        /// <summary>
        /// One shared message for every validation failure, so the message alone does not say which
        /// check failed.
        /// </summary>
        private const string INCORRECT_PARAM_ERROR = "Incorrect parameters. See documentation for more details";

        public static ServerStartupParameters GetServerStartupParameters(string[] args)
        {
            var result = new ServerStartupParameters();

            foreach (var argument in args)
            {
                if (KeyParameterParsed(argument, out var key, out var val))
                {
                    switch (key)
                    {
                        case StartupCommandNames.PG_CONNECTION_STRING_COMMAND:
                            result.PgConnectionString = ConnectionSettings.GetPgConnectionString(val);
                            break;
                        case StartupCommandNames.HTTP_PORT_COMMAND:
                            // Parsed with the invariant culture: "8080" works, while "8,080" or an
                            // empty value throws FormatException.
                            result.ServerParameters.HttPort = int.Parse(val, CultureInfo.InvariantCulture);
                            break;
                        case StartupCommandNames.HTTPS_PORT_COMMAND:
                            result.ServerParameters.HttpsPort = int.Parse(val, CultureInfo.InvariantCulture);
                            break;
                        case StartupCommandNames.INDEX_PATH_COMMAND:
                            // ValidatePath does not catch, so a path Path.GetFullPath rejects,
                            // such as an empty value, throws from there before this
                            // ArgumentException is reached.
                            if (!ValidatePath(val))
                            {
                                throw new ArgumentException("Invalid index path");
                            }
                            result.IndexPath = val;
                            break;
                        case StartupCommandNames.SNAPSHOT_PATH_PATH_COMMAND:
                            if (!ValidatePath(val))
                            {
                                throw new ArgumentException("Invalid snapshot path");
                            }
                            result.SnapshotPath = val;
                            break;
                        case StartupCommandNames.LOGFILE_PATH_COMMAND:
                            if (!ValidatePath(val))
                            {
                                throw new ArgumentException("Invalid log file path");
                            }
                            result.LogFilePath = val;
                            break;
                        case StartupCommandNames.LOGFILE_SIZE_COMMAND:
                            result.LogFileSize = int.Parse(val, CultureInfo.InvariantCulture);
                            break;
                        case StartupCommandNames.READONLY_COMMAND:
                            // bool.Parse accepts "true" or "false" in any casing; "1" or "yes"
                            // throws FormatException.
                            result.IsReadOnlyNode = bool.Parse(val);
                            break;
                        case StartupCommandNames.PIPE_NAME_COMMAND:
                            result.PipeName = val;
                            break;
                        case StartupCommandNames.SNAPSHOT_ENABLED_COMMAND:
                            result.IsSnapshotEnabled = bool.Parse(val);
                            break;
                        case StartupCommandNames.SETTING_DIRECTORY_COMMAND:
                            if (!ValidatePath(val))
                            {
                                throw new ArgumentException("Invalid settings directory path");
                            }

                            result.SettingsDirectory = val;
                            break;
                        case StartupCommandNames.MIN_WORKERS_THREADS_COMMAND:
                            result.MinWorkerThreads = int.Parse(val, CultureInfo.InvariantCulture);
                            break;
                        case StartupCommandNames.COMPLETION_PORT_THREADS_COMMAND:
                            result.CompletionPortThreads = int.Parse(val, CultureInfo.InvariantCulture);
                            break;
                        case StartupCommandNames.CONFIGURE_PARAM_COMMAND:
                            // When true, clears any index path given earlier; an index path given after this
                            // option still takes effect.
                            result.IsConfigureMode = bool.Parse(val);
                            if (result.IsConfigureMode)
                            {
                                result.IndexPath = "";
                            }
                            break;
                        case StartupCommandNames.CONFIGURE_DB_NAME_COMMAND:
                            result.ConfigureDatabaseName = val;
                            break;
                        case StartupCommandNames.CONFIGURE_FILE_ARCHIVE_COMMAND:
                            result.ConfigureFileArchivePath = val;
                            break;
                        case StartupCommandNames.CONFIGURE_REDIS_COMMAND:
                            result.ConfiguredRedisConnectionString = val;
                            break;
                        case StartupCommandNames.CONFIGURE_PG_COMMAND:
                            result.ConfiguredPgConnectionString = val;
                            break;
                        case StartupCommandNames.CONFIGURE_AUTH_MODE:
                            if (IsAuthModeParamValid(val))
                            {
                                // The value is stored with its original casing, not as the enum's
                                // member name.
                                result.AuthenticationMode = val;
                            }
                            else
                            {
                                throw new ArgumentException("Invalid authentication mode parameter");
                            }
                            break;
                    }
                }
            }

            return result;
        }

        private static bool IsAuthModeParamValid(string param)
        {
            // Matches AuthenticationMode member names in any casing; as usual with Enum.TryParse,
            // a numeric string also passes.
            return Enum.TryParse(param, true, out AuthenticationMode _);
        }

        public static bool ValidatePath(string val)
        {
            // Exceptions from Path.GetFullPath propagate to the caller; ValidatePathSafe below
            // turns the listed ones into false.
            return !string.IsNullOrEmpty(Path.GetFullPath(val));
        }

        public static bool ValidatePathSafe(string val)
        {
            try
            {
                return !string.IsNullOrEmpty(Path.GetFullPath(val));
            }
            catch (ArgumentNullException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (System.Security.SecurityException)
            {
                return false;
            }
            catch (NotSupportedException)
            {
                return false;
            }
            catch (PathTooLongException)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks in order: a Postgres connection string naming a database, then an index path
        /// unless in configure mode. Normal mode stops there; configure mode adds four consistency
        /// checks, e.g. configure=true with --dbname but no --pg fails the first of them.
        /// </summary>
        public static void ValidateStartParamScale(ServerStartupParameters param)
        {
            if (param.PgConnectionString == null)
            {
                throw new PilotServerException(INCORRECT_PARAM_ERROR);
            }

            // A connection string the Npgsql builder cannot parse throws from the builder itself,
            // not as PilotServerException.
            var connBuilder = new NpgsqlConnectionStringBuilder(param.PgConnectionString.ConnectionString);
            if (string.IsNullOrEmpty(connBuilder.Database))
            {
                throw new PilotServerException(INCORRECT_PARAM_ERROR);
            }

            if (string.IsNullOrEmpty(param.IndexPath) && !param.IsConfigureMode)
            {
                throw new PilotServerException(INCORRECT_PARAM_ERROR);
            }

            if (!param.IsConfigureMode)
            {
                return;
            }

            if (IsInvalidPostgresConfigure(param))
            {
                throw new PilotServerException(INCORRECT_PARAM_ERROR);
            }

            if (IsInvalidRedisConfigure(param))
            {
                throw new PilotServerException(INCORRECT_PARAM_ERROR);
            }

            if (IsInvalidFileArchiveConfigure(param))
            {
                throw new PilotServerException(INCORRECT_PARAM_ERROR);
            }

            if (IsInvalidAuthModeConfigure(param))
            {
                throw new PilotServerException(INCORRECT_PARAM_ERROR);
            }
        }

        private static bool IsInvalidPostgresConfigure(ServerStartupParameters param)
        {
            // A database name to configure requires the --pg connection string to be given as
            // well.
            return !string.IsNullOrEmpty(param.ConfigureDatabaseName) && string.IsNullOrEmpty(param.ConfiguredPgConnectionString);
        }

        private static bool IsInvalidRedisConfigure(ServerStartupParameters param)
        {
            return !string.IsNullOrEmpty(param.ConfiguredRedisConnectionString) && string.IsNullOrEmpty(param.PgConnectionString.ConnectionString);
        }

        private static bool IsInvalidFileArchiveConfigure(ServerStartupParameters param)
        {
            // A file archive path needs both the main connection string and the --pg connection
            // string.
            return !string.IsNullOrEmpty(param.ConfigureFileArchivePath) && (string.IsNullOrEmpty(param.PgConnectionString.ConnectionString)
                                                                                        || string.IsNullOrEmpty(param.ConfiguredPgConnectionString));
        }

        private static bool IsInvalidAuthModeConfigure(ServerStartupParameters param)
        {
            return !string.IsNullOrEmpty(param.AuthenticationMode) && string.IsNullOrEmpty(param.PgConnectionString.ConnectionString);
        }

        private static bool KeyParameterParsed(string argument, out string key, out string val)
        {
            key = val = null;
            // Splitting at most in two keeps '=' inside values: "--pg=Host=a;Database=b" gives key
            // "--pg" and value "Host=a;Database=b".
            var data = argument.Split(new[] { '=' }, 2);
            if (data.Length != 2)
            {
                return false;
            }

            // Only the key is lowercased, so "--HttpPort" matches while values keep their case.
            key = data[0].Trim().ToLower(CultureInfo.CurrentCulture);
            val = RemoveExtraCharacter(data[1].Trim());

            return true;
        }

        private static string RemoveExtraCharacter(string arg)
        {
            if (string.IsNullOrEmpty(arg))
            {
                return arg;
            }

            // A value starting with '{' loses its first and last characters whatever the last one
            // is, e.g. "{abc}" becomes "abc".
            if (arg[0] == '{')
            {
                return arg.Substring(1, arg.Length - 2);
            }

            return arg;
        }
    }
}
