/*
 * Collects the message texts for missing arguments, failures and successes of the admin commands.
 * Several carry composite-format placeholders ({0}, {1}, ...) meant for string.Format, and the
 * admin client prints some of them directly when its own argument checks fail. Because they are
 * const, each value is compiled into every assembly that reads it, so a changed text reaches those
 * callers only after they are rebuilt.
 */
namespace Welletec.Pilot.Server.Pipes
{
    public class PipeResponces
    {
       
        /// <summary>
        /// CONFIGURATION_NOT_FOUND_ERROR and CONFIG_FILE_NOT_FOUND_ERROR hold identical text.
        /// </summary>
        public const string CONFIGURATION_NOT_FOUND_ERROR = "Configuration file is not specified";
        /// <summary>
        /// Takes the database name as {0}; the text for a name that was not given at all has no
        /// placeholder and is DATABASE_NOT_FOUND_ERROR below.
        /// </summary>
        public const string DATABASE_NAME_NOT_FOUND_ERROR = "Database [{0}] not found";
        public const string DATABASE_NOT_FOUND_ERROR= "Database name is not specified";
        public const string LOGIN_NOT_FOUND_ERROR= "Login is not specified";
        public const string PASSWORD_NOT_FOUND_ERROR = "Password is not specified";
        public const string CONFIG_FILE_NOT_FOUND_ERROR = "Configuration file is not specified";
        public const string DATABASE_PATH_NOT_FOUND_ERROR = "Database path is not specified";
        public const string DATABASE_CONNECTION_STRING_NOT_FOUND_ERROR = "Database connection string is not specified";
        public const string DEST_FOLDER_NOT_FOUND_ERROR = "Destination folder is not specified";
        public const string TEMP_FOLDER_NOT_FOUND_ERROR = "Temporary folder is not specified";
        public const string SOURCE_FA_NOT_FOUND_ERROR = "Source file archive is not specified";
        public const string DEST_FA_NOT_FOUND_ERROR = "Destination file archive is not specified";
        public const string URL_FA_NOT_FOUND_ERROR = "Url for s3 is not specified";
        public const string ACCESS_KEY_FA_NOT_FOUND_ERROR = "Access key id is not specified";
        public const string SECRET_KEY_FA_NOT_FOUND_ERROR = "Secret access key is not specified";
        public const string BUCKET_NAME_FA_NOT_FOUND_ERROR = "Bucket name is not specified";
        public const string DOCVERSION_NOT_FOUND_ERROR = "Document version is not specified";
        public const string FA_NAME_NOT_FOUND = "File archive name is not specified";
        public const string FA_NOT_FOUND = "File archive with such name is not found in the database";
        public const string FAS_NOT_FOUND = "At least one file archive path must be provided";
        public const string DATABASE_INDEX_PATH_NOT_FOUND_ERROR = "Database index path is not specified";
        public const string UNKNOWN_NUMBER_OF_PARAMETERS_ERROR = "Unknown number of parameters";
        /// <summary>
        /// A template with placeholders needs at least as many arguments as its highest index plus
        /// one, or string.Format throws FormatException.
        /// </summary>
        public const string FA_CANT_DELETE = "File archive [{0}] can not be deleted from the database (it might be writable or not empty)";
        public const string FA_ADD_OK = "File archive is added with the id: {0}";
        public const string FA_DELETE_OK = "File archive [{0}] ({1}) is deleted from the database.";
        public const string FA_CANT_WRITABLE = "File archive {0} can not be set writable";
        public const string FA_SET_WRITABLE_OK = "File archive [{0}] has been set writable";
        /// <summary>
        /// Needs five arguments, {0} to {4}; the third is printed in brackets after "Name:".
        /// </summary>
        public const string FA_INFO_FORMAT = "{0} {1}, Name: [{2}], Writable: {3}, folder: {4}";
        public const string FA_FOLDER_DUPLICATE_ERROR = "File Archive with such name or folder is already present in the database";
        public const string FA_MARKER_OR_FOLDER_MISSED = "Path to file archive folder or marker file is missed";
        /// <summary>
        /// Printed by CommandsController.AttachPgDatabase when fewer than three values follow the
        /// command name.
        /// </summary>
        public const string ATTACH_PG_DATABASE_PARAMS_MISSED = "Missed pg database attach params";
        public const string SET_RABBITMQ_CONNECTION_PARAMS_MISSED = "Missed set RabbitMQ connection params";
        public const string ATTACH_SUCCESS = "Database attachment completed successfully";
        public const string DETACH_SUCCESS = "Database detachment completed successfully";

        public const string SUCCESS = "Success";
    }
}
