/*
 * Merges one collision journal database into the database behind a given connection. When the
 * source has the same schema version as the target, a prepared SQL batch attaches the source file
 * and copies its tables directly. Otherwise, the source is read row by row through a version-aware
 * selector and written through CollisionDetectorWriter, which rebuilds relations before
 * committing.
 */
using Welletec.Pilot.BimUtils.Database;
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    internal class DatabaseMerger : IDisposable
    {
        private readonly SQLiteConnection _connection;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramToMergePath;
        private readonly long _currentVersion;

        public DatabaseMerger(SQLiteConnection connection, long version)
        {
            _connection = connection;
            _currentVersion = version;
            _command = MergeCommands.GetMergeCommand(connection, version);
            // The source path is bound through this single parameter, which is created once and
            // reused by every Merge call.
            _paramToMergePath = new SQLiteParameter
            {
                DbType = DbType.String,
                ParameterName = "@toMergePath"
            };
            _command.Parameters.Add(_paramToMergePath);
        }

        /// <summary>
        /// Returns the source's version whichever path is taken. target is used only by the
        /// row-by-row path, which opens its own writer on that file instead of using _connection.
        /// </summary>
        public long Merge(string target, string pathToMerge)
        {
            var version = GetVersion(pathToMerge);
            if (_currentVersion == version)
            {
                _paramToMergePath.Value = pathToMerge;
                _command.ExecuteNonQuery();
                return version;
            }

            MergeManually(target, pathToMerge, version);
            return version;

        }

        private void MergeManually(string target, string pathToMerge, long version)
        {
            using (var pathToMergeConnection = new DatabaseConnector().ConnectReadOnly(pathToMerge))
            {
                using (var selector = new CollisionResultSelector(pathToMergeConnection, version))
                {
                    using (var writer = new CollisionDetectorWriter(target))
                    {
                        using (var transaction = writer.BeginTransaction())
                        {
                            foreach (var collision in selector.Select())
                            {
                                writer.InsertOrUpdate(collision.Dto);
                            }

                            writer.BuildRelations();

                            transaction.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the file read-only just to read its stored version, then closes it.
        /// </summary>
        public static long GetVersion(string databaseFilename)
        {
            using (var connection = new DatabaseConnector().ConnectReadOnly(databaseFilename))
            {
                return DatabaseCreatorBase.GetDatabaseVersion(connection);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
