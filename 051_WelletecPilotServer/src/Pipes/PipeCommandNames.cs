/*
 * Defines, as string constants, the long and short command-line switch spellings for the server's
 * service-control and administration commands, with one "--" form and one "-" form per command.
 */
namespace Welletec.Pilot.Server.Pipes
{
    public class PipeCommandNames
    {
        /// <summary>
        /// Service control: start, stop and status, with the short forms -1, -0 and -s.
        /// </summary>
        public const string START_SERVICE_COMMAND = "--start";
        public const string START_SERVICE_COMMAND_SHORT = "-1";
        public const string STOP_SERVICE_COMMAND = "--stop";
        public const string STOP_SERVICE_COMMAND_SHORT = "-0";
        public const string SERVICE_STATUS_COMMAND = "--status";
        public const string SERVICE_STATUS_COMMAND_SHORT = "-s";
        public const string ADMIN_COMMAND_SHORT = "-a";
        public const string ADMIN_COMMAND = "--admin";
        /// <summary>
        /// Reading and writing the configuration.
        /// </summary>
        public const string READ_CONFIGURATION_COMMAND = "--readconfiguration";
        public const string READ_CONFIGURATION_COMMAND_SHORT = "-rc";
        public const string WRITE_CONFIGURATION_COMMAND = "--writeconfiguration";
        public const string WRITE_CONFIGURATION_COMMAND_SHORT = "-wc";
        public const string LIST_DATABASES_COMMAND = "--listdb";
        public const string LIST_DATABASES_COMMAND_SHORT = "-l";
        public const string VERSION_COMMAND = "--version";
        public const string VERSION_COMMAND_SHORT = "-v";
        /// <summary>
        /// Backup and compress, with the short forms -b and -c.
        /// </summary>
        public const string BACKUP_COMMAND = "--backup";
        public const string BACKUP_COMMAND_SHORT = "-b";
        public const string COMPRESS_COMMAND = "--compress";
        public const string COMPRESS_COMMAND_SHORT = "-c";
        /// <summary>
        /// The fa-prefixed switches cover file-archive commands: migration, migration analysis,
        /// cleanup, verification and info. -fam is a prefix of -fama, so the two are told apart
        /// only by comparing whole strings.
        /// </summary>
        public const string MIGRATE_COMMAND = "--famigrate";
        public const string MIGRATE_COMMAND_SHORT = "-fam";
        public const string MIGRATE_ANALYSIS_COMMAND = "--famigrateanalysis";
        public const string MIGRATE_ANALYSIS_COMMAND_SHORT = "-fama";
        public const string CLEANUP_ARCHIVE_COMMAND = "--facleanup";
        public const string CLEANUP_ARCHIVE_COMMAND_SHORT = "-fac";
        public const string VERIFY_ARCHIVE_COMMAND = "--faverify";
        public const string VERIFY_ARCHIVE_COMMAND_SHORT = "-fav";
        public const string GET_FARCHIVE_INFO_COMMAND = "--fainfo";
        public const string GET_FARCHIVE_INFO_COMMAND_SHORT = "-fai";
        /// <summary>
        /// -faa is a prefix of -faas3; the S3 form of adding a file archive differs only by its
        /// suffix.
        /// </summary>
        public const string ADD_FILEARCHIVE_COMMAND = "--faadd";
        public const string ADD_FILEARCHIVE_COMMAND_SHORT = "-faa";
        public const string ADD_FILEARCHIVE_S3_COMMAND = "--faadds3";
        public const string ADD_FILEARCHIVE_S3_COMMAND_SHORT = "-faas3";
        public const string DELETE_FILEARCHIVE_COMMAND = "--fadelete";
        public const string DELETE_FILEARCHIVE_COMMAND_SHORT = "-fad";
        public const string SET_FILEARCHIVE_WRITABLE_COMMAND = "--fawritable";
        public const string SET_FILEARCHIVE_WRITABLE_COMMAND_SHORT = "-faw";
        /// <summary>
        /// Database configuration, attach and detach. --attachpg and -atpg are the pg attach form,
        /// and -at is a prefix of -atpg.
        /// </summary>
        public const string ADD_DATABASE_CONFIG_COMMAND_SHORT = "-ac";
        public const string ADD_DATABASE_CONFIG_COMMAND = "--add";
        public const string ATTACH_DATABASE_COMMAND_SHORT = "-at";
        public const string ATTACH_DATABASE_COMMAND = "--attach";
        public const string DETACH_DATABASE_COMMAND_SHORT = "-de";
        public const string DETACH_DATABASE_COMMAND = "--detach";
        public const string ATTACH_PG_DATABASE_COMMAND_SHORT = "-atpg";
        public const string ATTACH_PG_DATABASE_COMMAND = "--attachpg";
        /// <summary>
        /// Setting and deleting the RabbitMQ connection.
        /// </summary>
        public const string SET_RABBITMQ_CONNECTION_COMMAND_SHORT = "-rmq";
        public const string SET_RABBITMQ_CONNECTION_COMMAND = "--rabbitmq";
        public const string DELETE_RABBITMQ_CONNECTION_COMMAND_SHORT = "-drmq";
        public const string DELETE_RABBITMQ_CONNECTION_COMMAND = "--deleterabbitmq";
    }
}
