/*
 * Turns command-line arguments of the form key=value into a ServerStartupParameters object, then
 * checks that the values fit together before startup. Arguments run in order, so when a key
 * appears twice the later value wins. Arguments with no '=' and keys no case handles are ignored.
 * Bad numbers, booleans, paths or auth modes make parsing throw. ValidateStartParamScale always
 * needs a Postgres connection string with a database name. It needs an index path unless configure
 * mode is on, and in configure mode it also checks the dependencies between the configure options.
 */
using System;
using System.Globalization;
using System.IO;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PostgresConnector;
using Npgsql;

namespace Welletec.Pilot.Server.Config
{
    public class StartupCommandController
    {
        /// <summary>
        /// The one message used for every failed check in ValidateStartParamScale, so the exception
        /// does not tell which check failed.
        /// </summary>
        private const string INCORRECT_PARAM_ERROR = "Incorrect parameters. See documentation for more details";

        public static ServerStartupParameters GetServerStartupParameters(string[] args)
        {
            var result = new ServerStartupParameters();
            foreach (var argument in args)
            {
                // Skips any argument without '='. The key is already trimmed and lower-cased here.
                if (!KeyParameterParsed(argument, out var key, out var val)) continue;
                
                switch (key)
                {
                    case StartupCommandNames.PG_CONNECTION_STRING_COMMAND:
                        result.PgConnectionString = ConnectionSettings.GetPgConnectionString(val);
                        break;
                    case StartupCommandNames.HTTP_PORT_COMMAND:
                        // Parsed with the invariant culture. A value that is not an integer throws
                        // FormatException and stops parsing.
                        result.ServerParameters.HttPort = int.Parse(val, CultureInfo.InvariantCulture);
                        break;
                    case StartupCommandNames.HTTPS_PORT_COMMAND:
                        result.ServerParameters.HttpsPort = int.Parse(val, CultureInfo.InvariantCulture);
                        break;
                    case StartupCommandNames.INDEX_PATH_COMMAND:
                        // ValidatePath lets exceptions from Path.GetFullPath pass through, so a
                        // malformed path may fail with that exception rather than with this
                        // message.
                        if (!ValidatePath(val)) throw new ArgumentException("Invalid index path");
                        result.IndexPath = val;
                        break;
                    case StartupCommandNames.SNAPSHOT_PATH_PATH_COMMAND:
                        if (!ValidatePath(val)) throw new ArgumentException("Invalid snapshot path");
                        result.SnapshotPath = val;
                        break;
                    case StartupCommandNames.LOGFILE_PATH_COMMAND:
                        if (!ValidatePath(val)) throw new ArgumentException("Invalid log file path");
                        result.LogFilePath = val;
                        break;
                    case StartupCommandNames.LOGFILE_SIZE_COMMAND:
                        result.LogFileSize = int.Parse(val, CultureInfo.InvariantCulture);
                        break;
                    case StartupCommandNames.READONLY_COMMAND:
                        // bool.Parse accepts "true" or "false" in any case and throws on anything
                        // else.
                        result.IsReadOnlyNode = bool.Parse(val);
                        break;
                    case StartupCommandNames.PIPE_NAME_COMMAND:
                        result.PipeName = val;
                        break;
                    case StartupCommandNames.SNAPSHOT_ENABLED_COMMAND:
                        result.IsSnapshotEnabled = bool.Parse(val);
                        break;
                    case StartupCommandNames.SETTING_DIRECTORY_COMMAND:
                        if (!ValidatePath(val)) throw new ArgumentException("Invalid settings directory path");
                        result.SettingsDirectory = val;
                        break;
                    case StartupCommandNames.MIN_WORKERS_THREADS_COMMAND:
                        result.MinWorkerThreads = int.Parse(val, CultureInfo.InvariantCulture);
                        break;
                    case StartupCommandNames.COMPLETION_PORT_THREADS_COMMAND:
                        result.CompletionPortThreads = int.Parse(val, CultureInfo.InvariantCulture);
                        break;
                    case StartupCommandNames.CONFIGURE_PARAM_COMMAND:
                        // When true, clears IndexPath, so an index path given before this option is
                        // discarded and one given after it is kept.
                        result.IsConfigureMode = bool.Parse(val);
                        if (result.IsConfigureMode) result.IndexPath = "";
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
                        // The mode is matched against AuthenticationMode names without regard to
                        // case, but it is stored exactly as typed.
                        var paramValid = IsAuthModeParamValid(val);
                        if (paramValid)
                            result.AuthenticationMode = val;
                        else
                            throw new ArgumentException("Invalid authentication mode parameter");
                        break;
                    case StartupCommandNames.ACCESS_TOKEN_SECRET_COMMAND:
                        result.AccessTokenSecret = val;
                        break;
                }
            }

            return result;
        }

        private static bool IsAuthModeParamValid(string param)
        {
            return Enum.TryParse<AuthenticationMode>(param, true, out _);
        }

        /// <summary>
        /// Returns true for any string that Path.GetFullPath can resolve. It does not check that
        /// the path exists, and it lets that method's exceptions, such as the one for a null or
        /// empty value, reach the caller.
        /// </summary>
        public static bool ValidatePath(string val)
        {
            var fullPath = Path.GetFullPath(val);
            return !string.IsNullOrEmpty(fullPath);
        }

        /// <summary>
        /// Does the same check as ValidatePath but returns false, instead of throwing, for the
        /// listed exceptions from Path.GetFullPath.
        /// </summary>
        public static bool ValidatePathSafe(string val)
        {
            try
            {
                var fullPath = Path.GetFullPath(val);
                return !string.IsNullOrEmpty(fullPath);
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
        /// Checks run in a fixed order and stop at the first failure. Example: "--configure=true
        /// --dbname=x" with a valid --pgconnectionstring passes the index path check but fails the
        /// Postgres check, because --pg is missing. Without configure mode, the method returns
        /// after the index path check.
        /// </summary>
        public static void ValidateStartParamScale(ServerStartupParameters param)
        {
            if (param.PgConnectionString == null)
                throw new PilotServerException(INCORRECT_PARAM_ERROR);
            // May throw on its own if the connection string is malformed.
            var connectionString = new NpgsqlConnectionStringBuilder(param.PgConnectionString.ConnectionString);
            if (string.IsNullOrEmpty(connectionString.Database))
                throw new PilotServerException(INCORRECT_PARAM_ERROR);
            if (string.IsNullOrEmpty(param.IndexPath) && !param.IsConfigureMode)
                throw new PilotServerException(INCORRECT_PARAM_ERROR);
            if(!param.IsConfigureMode)
                return;    
            
            if(IsInvalidPostgresConfigure(param))
                throw new PilotServerException(INCORRECT_PARAM_ERROR);
            if(IsInvalidRedisConfigure(param))
                throw new PilotServerException(INCORRECT_PARAM_ERROR);
            if(IsInvalidFileArchiveConfigure(param))
                throw new PilotServerException(INCORRECT_PARAM_ERROR);
            if (IsInvalidAuthModeConfigure(param)) 
                throw new PilotServerException(INCORRECT_PARAM_ERROR);
        }

        /// <summary>
        /// A database name in configure mode needs a connection string given with --pg.
        /// </summary>
        private static bool IsInvalidPostgresConfigure(ServerStartupParameters param) =>
            !string.IsNullOrEmpty(param.ConfigureDatabaseName) && string.IsNullOrEmpty(param.ConfiguredPgConnectionString);
        
        /// <summary>
        /// These three checks read param.PgConnectionString without a null check, which is safe
        /// because the first check in ValidateStartParamScale rejects null.
        /// </summary>
        private static bool IsInvalidRedisConfigure(ServerStartupParameters param) =>
            !string.IsNullOrEmpty(param.ConfiguredRedisConnectionString) && string.IsNullOrEmpty(param.PgConnectionString.ConnectionString);
        
        /// <summary>
        /// A file archive path needs both the main connection string and the --pg one.
        /// </summary>
        private static bool IsInvalidFileArchiveConfigure(ServerStartupParameters param) =>
            !string.IsNullOrEmpty(param.ConfigureFileArchivePath) && (string.IsNullOrEmpty(param.PgConnectionString.ConnectionString) || string.IsNullOrEmpty(param.ConfiguredPgConnectionString));
        
        private static bool IsInvalidAuthModeConfigure(ServerStartupParameters param) =>
            !string.IsNullOrEmpty(param.AuthenticationMode) && string.IsNullOrEmpty(param.PgConnectionString.ConnectionString);
        
        

        /// <summary>
        /// Splits at the first '=' only, so "--pgconnectionstring=Host=a;Database=b" keeps
        /// "Host=a;Database=b" as the value. The key is lower-cased with the current culture.
        /// </summary>
        private static bool KeyParameterParsed(string argument, out string key, out string val)
        {
            key = val = null;
            string[] keyVal = argument.Split(new[] { '=' }, 2);
            if (keyVal.Length != 2) return false;
            key = keyVal[0].Trim().ToLower(CultureInfo.CurrentCulture);
            val = RemoveExtraCharacter(keyVal[1].Trim());
            return true;
        }

        private static string RemoveExtraCharacter(string arg)
        {
            if(string.IsNullOrEmpty(arg)) return arg;
            // Removes the first and the last character whenever the value starts with '{', so
            // "{abc}" becomes "abc" and "{abc" becomes "ab". A value that is just "{" makes
            // Substring throw.
            return arg[0] == '{' ? arg.Substring(1, arg.Length - 2) : arg;
        }
        
    }
}
