/*
 * Converts the ".bm" files of a coordination model's model parts to a newer SQLite node format.
 * Update walks every model part of the two part types, every file snapshot of each part, and every
 * live ".bm" file in those snapshots. It copies each file to a temp path and upgrades the copy in
 * place with UpdateBm. If the copy's MD5 has changed, it puts the copy into the same snapshot in
 * place of the old file. UpdateBm reads the database version and picks a per-row converter for
 * version 0 or version 1. That converter rewrites the float mesh placements as doubles, and
 * UpdateBm then stamps user_version as DATABASE_VERSION. In a finally block, every file that was
 * opened from storage is passed to DeleteFile, even when the loop stops on an error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Serialization;
using Welletec.Pilot.BimUtils.Tools;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using ProtoBuf;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater.ModelVersions
{
    public class ModelMetadataVersionUpdaterV7 : IModelMetadataVersionUpdater
    {
        private const int DATABASE_VERSION = 2;
        private readonly IDataSource _dataSource;
        private readonly IFileStorage _fileStorage;
        private readonly ICoordinationModelService _coordinationModelService;

        public ModelMetadataVersionUpdaterV7(IDataSource dataSource, IFileStorage fileStorage, ICoordinationModelService coordinationModelService)
        {
            _dataSource = dataSource;
            _fileStorage = fileStorage;
            _coordinationModelService = coordinationModelService;
        }
        
        public void Update(INObject coordinationModel)
        {
            var modelPartType = _dataSource.GetType("bim_modelPart");
            var modelPartOther3DModelType = _dataSource.GetType("bim_modelPart_other3Dmodel");
    
            var modelPartIds = _coordinationModelService.GetAllModelParts(coordinationModel.Id,
                new List<int> {modelPartType.Id, modelPartOther3DModelType.Id});
            // A coordination model with no parts of either type needs no work, so the method
            // returns without loading any objects.
            if (!modelPartIds.Any()) return;
            var modelPartsObjects = _dataSource.GetObjects(modelPartIds.ToArray());
            var filesToDelete = new HashSet<Guid>();
            try
            {
                // The actual snapshot is appended after the previous ones, so the history and the
                // current version of each part are all converted.
                foreach (var modelPartObject in modelPartsObjects)
                foreach (var fileSnapshot in modelPartObject.PreviousFileSnapshots
                    .Append(modelPartObject.ActualFileSnapshot))
                foreach (var file in fileSnapshot.Files.Where(f => f.Name.ToLower().EndsWith(".bm")).ToList())
                {
                    if (file.IsDeleted) continue;
                    var fileName = System.IO.Path.GetTempFileName();
                    var fileInfo = _fileStorage.OpenFile(file);
                    // The id is recorded right after OpenFile, before the copy and the upgrade. If
                    // a later step throws, the finally block still passes this file to DeleteFile.
                    filesToDelete.Add(file.Id);
                    File.Copy(fileInfo.PhysicalPath, fileName, true);
                    // The upgrade works only on the temp copy. The stored file is touched only if
                    // the checksum below shows that the copy changed.
                    UpdateBm(fileName);
    
                    Md5 md5;
                    using (var fileStream = new FileStream(fileName, FileMode.Open))
                        md5 = fileStream.ComputeMd5();
    
                    // The MD5 values match when UpdateBm found the database already at version 2
                    // or higher. In that case no new file is written to the snapshot.
                    if (!file.Md5.Equals(md5))
                    {
                        var modifier = _dataSource.GetModifier();
                        var builder = modifier.EditObject(modelPartObject.Id);
                        // The stream factory opens the temp file only when it is called. The temp
                        // file is deleted only after Apply has run.
                        var newFileInfo = new DocumentInfo(file.Name, () => File.OpenRead(fileName), file.Created,
                            file.Accessed, file.Modified);
                        builder.ReplaceFileInSnapshot(fileSnapshot.Created, file.Id, newFileInfo, _fileStorage);
                        modifier.Apply();
                    }
    
                    File.Delete(fileName);
                }
            }
            finally
            {
                // The loop runs over the file ids in the set, so a file id that appears in several
                // snapshots is passed to DeleteFile once.
                foreach (var id in filesToDelete)
                    _fileStorage.DeleteFile(id);
            }
        }
    
        /// <summary>
        /// The file is read through a read-only connection and written through a second connection
        /// inside a transaction. Both connections use WAL journal mode, in which SQLite lets one
        /// reader and one writer work on the same file at once.
        /// </summary>
        private static void UpdateBm(string fileName)
        {
            using (var reader = GetConnection(fileName, true))
            using (var selectCommand = GetSelectCommand(reader))
            using (var bmReader = selectCommand.ExecuteReader())
            using (var writer = GetConnection(fileName, false))
            using (var transaction = writer.BeginTransaction())
            {
                var currentDatabaseVersion = GetDatabaseVersion(reader);
                // Returning here disposes the transaction without a commit, so an up-to-date file
                // is left as it was.
                if (currentDatabaseVersion >= DATABASE_VERSION) return;
                var update = GetUpdater(currentDatabaseVersion);
                while (bmReader.Read())
                {
                    // A row whose object_id is NULL or Guid.Empty is skipped. Every UPDATE
                    // statement matches rows on object_id, so such a row cannot be targeted.
                    var id = bmReader.IsDBNull("object_id") ? Guid.Empty : bmReader.GetGuid("object_id");
                    if (!id.Equals(Guid.Empty))
                        update(bmReader, id, writer);
                }
                // The version stamp is written inside the same transaction as the row updates, so
                // Commit stores the converted rows and the new version together.
                UpdateDatabaseVersion(writer);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Version-0 rows keep their mesh placements in the "placement" column, in the custom
        /// binary layout that DeserializeObsoleteMeshProperties reads. The rewritten data goes back
        /// into the same column. A NULL placement leaves the row unchanged.
        /// </summary>
        private static void UpdateV0Node(SQLiteDataReader reader, Guid id, SQLiteConnection connection)
        {
            var placement = reader.IsDBNull("placement")
                ? null
                : DeserializeObsoleteMeshProperties(reader.GetFieldValue<byte[]>("placement"));
        
            if (placement == null) return;
            var meshesProperties = GetNewMeshesProperties(placement);
            using (var cmd = GetUpdateCommand(connection, "placement", id,
                       MeshPropertiesSerializer.Serialize(meshesProperties)))
                cmd.ExecuteNonQuery();
        }
        
        /// <summary>
        /// Version-1 rows hold a protobuf ObsoleteIfcNode in the "data" column. The row is
        /// rewritten as an IfcNode with double placements. OldAttributes is not carried over.
        /// </summary>
        private static void UpdateV1Node(SQLiteDataReader reader, Guid id, SQLiteConnection connection)
        {
            var ifcNode = reader.IsDBNull("data")
                ? null
                : BimProtoSerializer.Deserialize<ObsoleteIfcNode>(reader.GetFieldValue<byte[]>("data"));
        
            // This check runs before the null checks below. Any mesh placement of length 32 stops
            // the whole upgrade with an exception, and the open transaction is not committed.
            if (ifcNode?.MeshesProperties != null && ifcNode.MeshesProperties.Values.SelectMany(m => m)
                    .Any(m => m.MeshPlacement.Length == 32))
                throw new InvalidOperationException(
                    "Incorrect usage of ModelMetadataVersionUpdaterV7. Got 32 elements in MeshPlacement instead of 16.");
        
            if (ifcNode == null) return;
            Dictionary<Guid, List<MeshProperties>> meshesProperties = null;
            if (ifcNode.MeshesProperties != null)
                meshesProperties = GetNewMeshesProperties(ifcNode.MeshesProperties);
            GridObject gridObject = null;
            if (ifcNode.GridObject != null)
                gridObject = new GridObject
                {
                    GridAxes = ifcNode.GridObject.GridAxes,
                    Placement = ifcNode.GridObject.Placement.Select(v => (double) v).ToArray()
                };
        
            // A node that has neither mesh properties nor a grid object is left as stored.
            if (meshesProperties == null && gridObject == null) return;
            var updatedNode = new IfcNode
            {
                MeshesProperties = meshesProperties,
                ParentGuid = ifcNode.ParentGuid,
                Name = ifcNode.Name,
                Type = ifcNode.Type,
                RepresentationType = ifcNode.RepresentationType,
                RepresentationStatus = ifcNode.RepresentationStatus,
                RepresentationTypeEnum = ifcNode.RepresentationTypeEnum,
                RepresentationStatusFlag = ifcNode.RepresentationStatusFlag,
                GridObject = gridObject
            };
            // The node is validated before anything is written, so an invalid node throws instead
            // of being stored.
            updatedNode.ThrowIfIfcNodeDataInvalid();
        
            using (var cmd = GetUpdateCommand(connection, "data", id,
                       BimProtoSerializer.Serialize(updatedNode)))
                cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Version 0 maps to UpdateV0Node and version 1 to UpdateV1Node. Any other value throws
        /// NotSupportedException.
        /// </summary>
        private static Action<SQLiteDataReader, Guid, SQLiteConnection> GetUpdater(long databaseVersion)
        {
            return databaseVersion switch
            {
                0 => UpdateV0Node,
                1 => UpdateV1Node,
                _ => throw new NotSupportedException("Database version is not supported")
            };
        }
        
        /// <summary>
        /// Keys and colors are copied unchanged. Each float is widened to a double, so 0.1f becomes
        /// 0.100000001490116… and not the double literal 0.1.
        /// </summary>
        private static Dictionary<Guid, List<MeshProperties>> GetNewMeshesProperties(Dictionary<Guid, List<ObsoleteMeshProperties>> oldMeshesProperties)
        {
            return oldMeshesProperties.ToDictionary(kv => kv.Key, 
                kv => kv.Value.Select(p => new MeshProperties
                {
                    MeshColor = p.MeshColor,
                    MeshPlacement = p.MeshPlacement.Select(v => (double) v).ToArray()
                }).ToList());
        }

        /// <summary>
        /// The layout read here is an int entry count, then one entry after another: a Guid key, an
        /// int item count, and that many items of a uint color followed by a float array. The
        /// offset variable is passed by ref and advances through the bytes.
        /// </summary>
        private static Dictionary<Guid, List<ObsoleteMeshProperties>> DeserializeObsoleteMeshProperties(byte[] bytes)
        {
            var offset = 0;
            var cOfPlacements = SerializerUtils.ReadInt(bytes, ref offset);
            // A negative count makes the Dictionary constructor throw ArgumentOutOfRangeException.
            var result = new Dictionary<Guid, List<ObsoleteMeshProperties>>(cOfPlacements);
            for (var i = 0; i < cOfPlacements; i++)
            {
                var key = SerializerUtils.ReadGuid(bytes, ref offset);
                var c = SerializerUtils.ReadInt(bytes, ref offset);
                var list = new List<ObsoleteMeshProperties>(c);
                for (var j = 0; j < c; j++)
                {
                    var item = new ObsoleteMeshProperties
                    {
                        MeshColor = SerializerUtils.ReadUint(bytes, ref offset),
                        MeshPlacement = SerializerUtils.ReadFloatArray(bytes, ref offset)
                    };
                    list.Add(item);
                }
                // If a key appears twice, the later list replaces the earlier one.
                result[key] = list;
            }
            return result;
        }

        /// <summary>
        /// The same settings serve the reading and the writing connection, and only ReadOnly
        /// differs. Synchronous writes are off and DateTimeKind is UTC. The connection is returned
        /// already open, and the caller must dispose it.
        /// </summary>
        private static SQLiteConnection GetConnection(string fileName, bool isReadOnly)
        {
            var stringBuilderForReadOnly = new SQLiteConnectionStringBuilder
            {
                DataSource = fileName,
                ReadOnly = isReadOnly,
                PageSize = 4096,
                CacheSize = 1000000,
                JournalMode = SQLiteJournalModeEnum.Wal,
                SyncMode = SynchronizationModes.Off,
                SetDefaults = false,
                DateTimeKind = DateTimeKind.Utc
            };
            var connection = new SQLiteConnection(stringBuilderForReadOnly.ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// A user_version at or above the target version is returned as is. Otherwise the version
        /// is inferred from the table layout: a "placement" column in nodes means version 0,
        /// otherwise version 1.
        /// </summary>
        private static int GetDatabaseVersion(SQLiteConnection connection)
        {
            using (var versionCommand = new SQLiteCommand("PRAGMA user_version", connection))
            {
                var userVersion = Convert.ToInt32(versionCommand.ExecuteScalar());
                if (userVersion >= DATABASE_VERSION) return userVersion;
            }
            using (var command = new SQLiteCommand("PRAGMA table_info (nodes)", connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    if (reader.GetString("name").Equals("placement"))
                        return 0;
                return 1;
            }
        }

        public static void UpdateDatabaseVersion(SQLiteConnection connection)
        {
            using (var command = new SQLiteCommand($"PRAGMA user_version = {DATABASE_VERSION};", connection))
            {
                command.CommandType = System.Data.CommandType.Text;
                command.ExecuteNonQuery();
            }
        }

        private static SQLiteCommand GetSelectCommand(SQLiteConnection connection)
        {
            return new SQLiteCommand("SELECT * FROM [nodes]", connection);
        }

        /// <summary>
        /// The column name is placed into the SQL text inside brackets. The shown callers pass only
        /// "placement" or "data". The row id and the blob are bound as parameters.
        /// </summary>
        private static SQLiteCommand GetUpdateCommand(SQLiteConnection connection, string column, Guid id, byte[] data)
        {
            var cmd = new SQLiteCommand(
                $"UPDATE [nodes] SET [{column}]=@data WHERE [object_id]=@object_id;",
                connection);
            var objectIdParameter = new SQLiteParameter
            {
                ParameterName = "@object_id",
                DbType = System.Data.DbType.Guid,
                Value = id
            };
            var dataParameter = new SQLiteParameter
            {
                ParameterName = "@data",
                DbType = System.Data.DbType.Binary,
                Value = data
            };
            cmd.Parameters.Add(objectIdParameter);
            cmd.Parameters.Add(dataParameter);
            return cmd;
        }

        /// <summary>
        /// The protobuf tags match the stored version-1 layout, so old "data" blobs deserialize
        /// into this class. The placements are floats, where the current IfcNode uses doubles.
        /// </summary>
        [ProtoContract]
        private class ObsoleteIfcNode
        {
            [ProtoMember(1)] public Dictionary<Guid, List<ObsoleteMeshProperties>> MeshesProperties { get; set; }
            [ProtoMember(2, IsPacked = true)] public Guid ParentGuid { get; set; }
            [ProtoMember(3, IsPacked = true)] public string Name { get; set; }
            [ProtoMember(4, IsPacked = true)] public string Type { get; set; }
            [ProtoMember(5, IsPacked = true)] public string RepresentationType { get; set; }
            [ProtoMember(6, IsPacked = true)] public string RepresentationStatus { get; set; }

            [Obsolete("Use Attributes")]
            [ProtoMember(7, IsPacked = true)]
            public string OldAttributes { get; set; }

            [ProtoMember(8, IsPacked = true)] public List<IfcType> RepresentationTypeEnum { get; set; }
            [ProtoMember(9, IsPacked = true)] public IfcRepresentationStatus RepresentationStatusFlag { get; set; }
            [ProtoMember(10)] public ObsoleteGridObject GridObject { get; set; }
        }

        /// <summary>
        /// This class is the per-mesh record of the old format: a packed color and a float
        /// placement array. It is filled both by protobuf and by the binary reader.
        /// </summary>
        [ProtoContract]
        private class ObsoleteMeshProperties
        {
            [ProtoMember(1, IsPacked = true)] public uint MeshColor { get; set; }
            [ProtoMember(2, IsPacked = true)] public float[] MeshPlacement { get; set; }
        }

        /// <summary>
        /// The old grid object holds float placements. UpdateV1Node copies its axes unchanged and
        /// widens the placements to doubles.
        /// </summary>
        [ProtoContract]
        public class ObsoleteGridObject
        {
            [ProtoMember(1)] public List<GridAxis> GridAxes { get; set; }
            [ProtoMember(2, IsPacked = true)] public float[] Placement { get; set; }
        }
    }
}
