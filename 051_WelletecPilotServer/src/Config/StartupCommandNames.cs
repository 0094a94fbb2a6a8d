/*
 * Lists the option keys matched against the parsed command line. All are lowercase with a "--"
 * prefix, and keys are lower-cased before they are compared, so users may type an option in any
 * case.
 */
namespace Welletec.Pilot.Server.Config
{
    public class StartupCommandNames
    {
        /// <summary>
        /// The value is turned into a PgConnectionString by ConnectionSettings.
        /// </summary>
        public const string PG_CONNECTION_STRING_COMMAND = "--pgconnectionstring";
        public const string HTTP_PORT_COMMAND = "--httpport";
        public const string HTTPS_PORT_COMMAND = "--httpsport";
        public const string INDEX_PATH_COMMAND = "--indexpath";
        public const string SNAPSHOT_PATH_PATH_COMMAND = "--snapshotpath";
        public const string LOGFILE_PATH_COMMAND = "--logfilepath";
        public const string LOGFILE_SIZE_COMMAND = "--logfilesize";
        public const string MIN_WORKERS_THREADS_COMMAND = "--minworkerthreads";
        public const string COMPLETION_PORT_THREADS_COMMAND = "--completionportthreads";
        public const string READONLY_COMMAND = "--readonly";
        public const string PIPE_NAME_COMMAND = "--pipename";
        public const string SNAPSHOT_ENABLED_COMMAND = "--snapshotenabled";
        public const string SETTING_DIRECTORY_COMMAND = "--settingsdirectory";
        /// <summary>
        /// The options from here down are the ones whose combination ValidateStartParamScale checks
        /// in configure mode, apart from the last one, which is only stored.
        /// </summary>
        public const string CONFIGURE_PARAM_COMMAND = "--configure";
        public const string CONFIGURE_DB_NAME_COMMAND = "--dbname";
        public const string CONFIGURE_FILE_ARCHIVE_COMMAND = "--filearchivepath";
        public const string CONFIGURE_REDIS_COMMAND = "--redis";
        public const string CONFIGURE_PG_COMMAND = "--pg";
        public const string CONFIGURE_AUTH_MODE = "--authmode";
        public const string ACCESS_TOKEN_SECRET_COMMAND = "--accesstokensecret";
    }
}
