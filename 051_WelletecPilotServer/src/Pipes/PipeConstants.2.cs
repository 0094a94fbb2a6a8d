/*
 * Gathers fixed names for the admin channel: the application name, the pipe name and the parameter
 * keys that commands read their arguments from.
 */
namespace Welletec.Pilot.Server.Pipes
{
    public class PipeConstants
    {
        public const string APP_NAME = "Pilot-Server";
        public const string PIPE_NAME = "pilot_server_admin";
        /// <summary>
        /// Parameter keys mix camelCase and all-lowercase spellings, and each value is the exact
        /// key text.
        /// </summary>
        public const string DB_NAME_PARAM = "databaseName";
        public const string DB_PATH_PARAM = "databasePath";
        public const string DEST_FOLDER_PARAM = "destination";
        public const string TEMP_FOLDER_PARAM = "temporaryFolder";
        public const string IS_VIRTUAL_HOSTED_PARAM = "isVirtualHosted";
        public const string REGION_PARAM = "region";
        public const string SOURCE_FILE_ARCHIVE_PARAM = "sourcefilearchive";
        public const string DEST_FILE_ARCHIVE_PARAM = "destfilearchive";
        public const string URL_FILE_ARCHIVE_S3_PARAM = "urlfilearchive";
        public const string ACCESS_KEY_FILE_ARCHIVE_S3_PARAM = "accesskeyfilearchive";
        /// <summary>
        /// The constant named SECRET_KEY maps to the key text privatekeyfilearchive.
        /// </summary>
        public const string SECRET_KEY_FILE_ARCHIVE_S3_PARAM = "privatekeyfilearchive";
        public const string DOCUMENT_VERSION_PARAM = "documentversion";
        public const string FILE_MASK_PARAM = "filemask";
        public const string DATE_FROM_PARAM = "datefrom";
        public const string DATE_TO_PARAM = "dateto";
        public const string PARENT_OBJECT_ID_PARAM = "parentId";
        public const string FA_NAME_PARAM = "filearchivename";
        public const string FA_PATH_PREFIX = "filearchivepath";
        public const string ADMIN_LOGIN_PARAM = "adminlogin";
        public const string CONFIGURATION_FILE_PARAM = "configfile";
        public const string ADMIN_PASSWORD_PARAM = "adminpassword";
        public const string PG_DB_CONNECTION_STRING_PARAM = "pgDatabaseConnectionString";

        /// <summary>
        /// Values for the document version parameter.
        /// </summary>
        public const string ALL_DOCUMENT_VERSIONS = "all";
        public const string ACTUAL_DOCUMENT_VERSIONS = "actual";
        public const string NONACTUAL_DOCUMENT_VERSIONS = "nonactual";
        
        /// <summary>
        /// Key for the database index path.
        /// </summary>
        public const string DB_INDEX_PATH = "indexPath";

        public const string RESET_DATABASE_ID = "resetDatabaseId";

        /// <summary>
        /// Host, port and credential keys used for connection settings.
        /// </summary>
        public const string HOST_NAME_PARAM = "hostname";
        public const string PORT_PARAM = "port";
        public const string USERNAME_PARAM = "username";
        public const string PASSWORD_PARAM = "password";
    }
}
