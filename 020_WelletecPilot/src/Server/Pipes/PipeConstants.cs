/*
 * Names the keys under which the admin client stores arguments in PipeCommand.Args, along with the
 * application and pipe names. The handlers write each argument under one of these keys, so
 * changing a string changes the key that the pipe message carries.
 */
namespace Welletec.Pilot.Server.Pipes
{
    public class PipeConstants
    {
        public const string APP_NAME = "Pilot-Server";
        /// <summary>
        /// CommandSender opens the pipe with this same text written as a literal, so the two have
        /// to be kept equal.
        /// </summary>
        public const string PIPE_NAME = "pilot_server_admin";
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
        public const string SECRET_KEY_FILE_ARCHIVE_S3_PARAM = "privatekeyfilearchive";
        public const string DOCUMENT_VERSION_PARAM = "documentversion";
        public const string FILE_MASK_PARAM = "filemask";
        public const string DATE_FROM_PARAM = "datefrom";
        public const string DATE_TO_PARAM = "dateto";
        public const string PARENT_OBJECT_ID_PARAM = "parentId";
        public const string FA_NAME_PARAM = "filearchivename";
        /// <summary>
        /// Used as a prefix with a 1-based counter: for "--attach db C:\db.dbp D:\fa1 D:\fa2" the
        /// keys are filearchivepath1 and filearchivepath2.
        /// </summary>
        public const string FA_PATH_PREFIX = "filearchivepath";

        public const string ADMIN_LOGIN_PARAM = "adminlogin";
        public const string CONFIGURATION_FILE_PARAM = "configfile";
        public const string ADMIN_PASSWORD_PARAM = "adminpassword";

        public const string PG_DB_CONNECTION_STRING_PARAM = "pgDatabaseConnectionString";

        public const string ALL_DOCUMENT_VERSIONS = "all";
        public const string ACTUAL_DOCUMENT_VERSIONS = "actual";
        public const string NONACTUAL_DOCUMENT_VERSIONS = "nonactual";

        public const string DB_INDEX_PATH = "indexPath";
        /// <summary>
        /// DetachDatabase stores its optional third argument under this key exactly as typed, or an
        /// empty string when it is left out.
        /// </summary>
        public const string RESET_DATABASE_ID = "resetDatabaseId";

        public const string HOST_NAME_PARAM = "hostname";
        public const string PORT_PARAM = "port";
        public const string USERNAME_PARAM = "username";
        public const string PASSWORD_PARAM = "password";
    }
}
