/*
 * Holds the DDL text that the creators run once, against a file with no tables, to build each kind
 * of database.
 */
namespace Welletec.Pilot.BimUtils.Database {
    internal class DatabaseScripts
    {
        /// <summary>
        /// In nodes and attributes, the key (object_id, revision) keeps one row per object per
        /// revision. Tessellations are keyed by their own id and carry object_id and revision as
        /// plain columns. WITHOUT ROWID stores each table ordered by its primary key.
        /// </summary>
        public static string CreateModelPartDatabaseScript
        {
            get
            {
                return @"
            CREATE TABLE [nodes] (
                [object_id] GUID,
                [revision] INT,
                [data] BLOB,
                PRIMARY KEY (object_id, revision)
            ) WITHOUT ROWID;

            CREATE TABLE [tessellations] (
              [id] GUID PRIMARY KEY, 
              [object_id] GUID, 
              [revision] INT, 
              [data] BLOB
            ) WITHOUT ROWID;

            CREATE TABLE [attributes] (
                [object_id] GUID,
                [revision] INT,
                [data] BLOB,
                PRIMARY KEY (object_id, revision)
            ) WITHOUT ROWID;

            ";
            }
        }


        /// <summary>
        /// time_stamp defaults to the current time with fractional seconds, taken from SQLite's
        /// 'NOW', which is UTC.
        /// </summary>
        public static string CreateServerLogDatabaseScript
        {
            get
            {
                return @"
            CREATE TABLE [server_operations] (
                [id] GUID PRIMARY KEY,
                [status_code] INTEGER,
                [kind_code] INTEGER,
                [file_name] TEXT,
                [file_id] GUID,
                [time_stamp] TIMESTAMP DATETIME DEFAULT(STRFTIME('%Y-%m-%d %H:%M:%f', 'NOW')),
                [user_id] INTEGER,
                [progress_value] INTEGER
            );
            ";
            }
        }

        // --- коллизии ---
        public static string CreateCollisionDetectorResultsDatabaseScript 
        { 
            // A collision row is keyed by its id plus the pair of element ids, and index [1]
            // supports lookups by that pair. These CREATE statements, other than
            // modelPartRelation's, have no IF NOT EXISTS. They rely on the caller running the
            // script only on a file without tables. In SQLite the NVARCHAR length is not enforced.
            get
            { 
                return @"
            CREATE TABLE [collisions] (
                [id] GUID,
                [date] INTEGER,
                [state_id] GUID,
                [first_id] GUID,
                [second_id] GUID,
                [first_modelpart_id] INT,
                [second_modelpart_id] INT,
                [first_type] NVARCHAR[200],
                [second_type] NVARCHAR[200],
                [mesh_data] BLOB,
                [transformation] BLOB,
                [counter] NVARCHAR[500],
                [volume] DOUBLE,
                PRIMARY KEY (id, first_id, second_id)
            ) WITHOUT ROWID;

            CREATE TABLE IF NOT EXISTS [modelPartRelation] (
                [id] INT NOT NULL,
                [part_id] GUID,
                PRIMARY KEY (id)
            ) WITHOUT ROWID;

            CREATE INDEX [1] ON [collisions]([first_id], [second_id]);
            ";
            }
        }

        // --- облако точек ---
        public static string CreatePointCloudDatabaseScript
        {
            get
            {
                // Every statement uses IF NOT EXISTS, so running the script again on a file that
                // already has these tables does nothing. points has no primary key, so duplicate
                // ids are allowed, and lookups by id go through points_index. In hierarchy, the
                // xmin to zmax columns hold a box's minimum and maximum corner. metadata stores
                // free-form text pairs.
                return @"
            CREATE TABLE IF NOT EXISTS points (
                id INT NOT NULL,
                data BLOB
            );

            CREATE INDEX IF NOT EXISTS points_index ON points (id);

            CREATE TABLE IF NOT EXISTS hierarchy (
                id INT NOT NULL,
                data_id INT NOT NULL,
                type SMALLINT,
                mask SMALLINT,
                num_points INT,
                offset BIGINT,
                size BIGINT,
                xmin REAL,
                ymin REAL,
                zmin REAL,
                xmax REAL,
                ymax REAL,
                zmax REAL
            );

            CREATE TABLE IF NOT EXISTS metadata (
                parameter TEXT,
                value TEXT
            );
            ";
            }
        }


        public static string BimModelCheckDatabaseScript
        {
            get
            {
                // checks rows point at checkDescription through check_id and at modelPartRelation
                // through part_id by integer id. None of this is enforced by a foreign key.
                return @"
            CREATE TABLE IF NOT EXISTS [checkDescription] (
                [id] INT NOT NULL,
                [description] TEXT,
                PRIMARY KEY (id)
            ) WITHOUT ROWID;

            CREATE TABLE IF NOT EXISTS [modelPartRelation] (
                [id] INT NOT NULL,
                [part_id] GUID,
                PRIMARY KEY (id)
            ) WITHOUT ROWID;

            CREATE TABLE IF NOT EXISTS [checks] (
                [id] INT NOT NULL,
                [object_id] GUID,
                [part_id] INT,
                [check_id] INT,
                [status] INT,
                PRIMARY KEY (id)
            ) WITHOUT ROWID;
            ";
            }
        }
    }
}
