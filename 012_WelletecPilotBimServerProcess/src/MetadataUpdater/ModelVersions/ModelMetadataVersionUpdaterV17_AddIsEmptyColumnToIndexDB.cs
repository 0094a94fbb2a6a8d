/*
 * Adds an is_empty column to the SQLite search index of each model part in a coordination model.
 * For every part, it takes the first stored file ending in .indexzbm2 and extracts it into a fresh
 * temporary directory. It then opens the database in one transaction and, if the column is
 * missing, adds the column and its index, commits and vacuums. The updated directory is then
 * passed to the V12 updater's AddIndexToModelPart. All temporary directories are deleted in a
 * finally block, even when a part throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Welletec.Pilot.Bim.Search.Indexer.SQLiteIndex;
using Welletec.Pilot.Bim.Search.SDK.Services;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.DataClasses;
using log4net;

namespace Welletec.Pilot.BimServer.Process.MetadataUpdater.ModelVersions
{
    internal class ModelMetadataVersionUpdaterV17_AddIsEmptyColumnToIndexDB : IModelMetadataVersionUpdater
    {
        private readonly IDataSource _dataSource;
        private readonly IFileStorage _fileStorage;
        private readonly ICoordinationModelService _coordinationModelService;
        private readonly INType _modelPartType;
        private readonly INType _other3dModelType;
        private readonly INType _shortCutType;

        public ModelMetadataVersionUpdaterV17_AddIsEmptyColumnToIndexDB(IDataSource dataSource,
                                                                        IFileStorage fileStorage,
                                                                        ICoordinationModelService coordinationModelService)
        {
            _dataSource = dataSource;
            _fileStorage = fileStorage;
            _coordinationModelService = coordinationModelService;

            _modelPartType = _dataSource.GetType("bim_modelPart");
            _shortCutType = _dataSource.GetType("Shortcut_E67517F1-93F5-4756-B651-133B816D43C8");
            _other3dModelType = _dataSource.GetType("bim_modelPart_other3Dmodel");
        }

        public void Update(INObject coordinationModel)
        {
            // If any of the three types is missing, no part is touched.
            if (_modelPartType == null || _other3dModelType == null || _shortCutType == null)
                return;

            var ids = ModelMetadataVersionUpdaterV12.GetModelPartsIds(_dataSource, _coordinationModelService,
                coordinationModel, _modelPartType.Id, _other3dModelType.Id, _shortCutType.Id);
            if (!ids.Any())
                return;

            var modelParts = _dataSource.GetObjects(ids);
            var processUtils = new ProcessUtils();
            var tempDirectories = new List<string>();
            try
            {
                foreach (var objects in modelParts)
                {
                    // Parts without such a file are skipped, and only the first matching file of a
                    // part is used.
                    var file = objects.ActualFileSnapshot.Files.FirstOrDefault(x => x.Name.EndsWith(".indexzbm2"));
                    if (file == null)
                        continue;
                    // A new Guid-named directory per part keeps the extracted databases apart, and
                    // it is registered for cleanup before anything inside it can fail.
                    var tempDir = Path.Combine(processUtils.GetBimServerTempDirectory(), Guid.NewGuid().ToString());
                    Directory.CreateDirectory(tempDir);
                    tempDirectories.Add(tempDir);
                    var destination = Path.Combine(tempDir, objects.Id + ".indexbm2");
                    DownloadZipIndexFileAndExtractInto(file, destination);
                    using (var indexDatabaseUpdater = new IndexDatabaseUpdater())
                    {
                        indexDatabaseUpdater.Connect(destination);
                        // When the column already exists, continue leaves the using block, which
                        // disposes the updater, and moves on without calling AddIndexToModelPart.
                        if (indexDatabaseUpdater.IsEmptyColumnExists())
                            continue;

                        indexDatabaseUpdater.CreateIsEmptyColumn();
                        indexDatabaseUpdater.Commit();
                    }

                    ModelMetadataVersionUpdaterV12.AddIndexToModelPart(objects, tempDir, _fileStorage, _dataSource);
                }
            }
            finally
            {
                foreach (var tempDirectory in tempDirectories)
                {
                    if (!Directory.Exists(tempDirectory))
                        continue;
                    Directory.Delete(tempDirectory, true);
                }
            }
        }

        private void DownloadZipIndexFileAndExtractInto(INFile file, string destination)
        {
            // The stored archive is read from its physical path, and it is deleted from file
            // storage by id once extraction has returned.
            SearchIndexReaderService.ExtractBmIndexesIntoFile(_fileStorage.OpenFile(file).PhysicalPath, destination);
            _fileStorage.DeleteFile(file.Id);
        }

        /// <summary>
        /// Holds one SQLite connection, command and transaction for a single index file. Connect
        /// opens the connection and starts the transaction, the check and alter calls run inside
        /// it, and Commit ends it; Dispose releases all three.
        /// </summary>
        private class IndexDatabaseUpdater : IDisposable
        {
            private static readonly ILog Logger = LogManager.GetLogger(typeof(IndexDatabaseUpdater));
            private readonly SQLiteConnection _connection;
            private SQLiteCommand _command;
            private SQLiteTransaction _transaction;

            private const string CHECK_IS_EMPTY_COLUMN_SCRIPT =
                "SELECT COUNT(*) FROM pragma_table_info('property_values') WHERE name = 'is_empty' ";
            /// <summary>
            /// SQLite only accepts adding a NOT NULL column when a non-null default is given, so
            /// every existing row gets is_empty = 0.
            /// </summary>
            private const string UPDATE_DATABASE_SCRIPT = "ALTER TABLE property_values ADD COLUMN is_empty TINYINT NOT NULL DEFAULT 0 ";
            /// <summary>
            /// IF NOT EXISTS lets this statement run without error when the index is already
            /// present.
            /// </summary>
            private const string CREATE_INDEXES_SCRIPT = "CREATE INDEX IF NOT EXISTS [index_empty_flag] ON [property_values]([is_empty]); ";

            public IndexDatabaseUpdater()
            {
                _connection = new SQLiteConnection();
                _command = _connection.CreateCommand();
                _command.CommandType = CommandType.Text;
            }

            public void Connect(string filePath)
            {
                try
                {
                    var builder = IndexDatabaseCreator.GetWriterConnectionStringBuilder(filePath);
                    _connection.ConnectionString = builder.ConnectionString;

                    _connection.Open();
                    // Turning synchronous off before the transaction stops SQLite from waiting for
                    // disk flushes during the writes.
                    PragmaSyncOff();

                    _transaction = _connection.BeginTransaction();
                }
                catch (Exception exc)
                {
                    // On failure, the partly opened objects are disposed and the error is rethrown
                    // as an SQLiteException that carries only the original message.
                    Logger.Fatal(nameof(Connect), exc);
                    _transaction?.Dispose();
                    _command?.Dispose();
                    _connection.Dispose();
                    throw new SQLiteException(exc.Message);
                }
            }

            public bool IsEmptyColumnExists()
            {
                _command.CommandText = CHECK_IS_EMPTY_COLUMN_SCRIPT;
                var result = (long)_command.ExecuteScalar();
                return result != 0;
            }

            public void CreateIsEmptyColumn()
            {
                _command.CommandText = UPDATE_DATABASE_SCRIPT;
                _command.ExecuteNonQuery();
            }

            private void PragmaSyncOff()
            {
                _command.CommandText = "PRAGMA synchronous = OFF;";
                _command.ExecuteNonQuery();
            }

            private void CreateIndexes()
            {
                _command.CommandText = CREATE_INDEXES_SCRIPT;
                _command.ExecuteNonQuery();
            }

            private void VacuumDataBase()
            {
                _command.CommandText = "VACUUM";
                _command.ExecuteNonQuery();
            }

            public void Commit()
            {
                // The index is created inside the transaction, while VACUUM runs only after the
                // commit because SQLite refuses to vacuum within an open transaction.
                CreateIndexes();
                _transaction?.Commit();
                VacuumDataBase();
            }

            public void Dispose()
            {
                _transaction?.Dispose();
                _command?.Dispose();
                _connection?.Dispose();
            }
        }
    }
}
