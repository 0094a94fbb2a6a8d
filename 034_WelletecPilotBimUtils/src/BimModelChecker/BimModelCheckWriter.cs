/*
 * Writes model-check results into a newly created SQLite database. The writer creates the
 * database, sets its version, opens a single transaction and passes every result to an internal
 * updater that holds three reusable REPLACE commands. Each result becomes one row in checks with a
 * running id, and its check text and model-part Guid are replaced by small integer ids. Those ids
 * are handed out on first sight and cached in two dictionaries. BuildRelations writes those
 * dictionaries to checkDescription and modelPartRelation, so it must run after the last
 * InsertOrUpdate. Dispose commits the transaction.
 */
using System;
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.BimUtils.Database;

namespace Welletec.Pilot.BimUtils.BimModelChecker
{
    public class BimModelCheckWriter : IBimModelCheckWriter
    {
        private readonly SQLiteConnection _connection;
        private readonly BimModelCheckResultUpdater _resultUpdater;
        /// <summary>
        /// One transaction covers the whole lifetime of the writer; no row is committed until
        /// Dispose.
        /// </summary>
        private readonly IDbTransaction _transaction;

        public BimModelCheckWriter(string filename)
        {
            var databaseCreator = new DatabaseCreator();
            _connection = databaseCreator.CreateBimModelCheckResultsDatabase(filename);
            databaseCreator.SetDatabaseVersion(_connection, BimModelCheckConstants.ACTUAL_VERSION);

            _resultUpdater = new BimModelCheckResultUpdater(_connection);
            _transaction = _connection.BeginTransaction();
        }

        public void InsertOrUpdate(string check, IBimModelCheckResult result)
        {
            _resultUpdater.InsertOrUpdate(check, result);
        }

        public void BuildRelations()
        {
            _resultUpdater.BuildRelations();
        }
        
        public void Dispose()
        {
            // Commit runs before the commands and the connection are released, so every row
            // written through the updater is committed first.
            _transaction.Commit();
            _transaction.Dispose();
            _resultUpdater.Dispose();
            _connection.Dispose();
        }
    }

    /// <summary>
    /// Owns the prepared commands and the id counters and maps. It does not own the connection,
    /// which the writer disposes.
    /// </summary>
    internal class BimModelCheckResultUpdater : IDisposable
    {
        private readonly SQLiteCommand _checksCommand;
        private readonly SQLiteCommand _partsCommand;
        private readonly SQLiteCommand _descriptionCommand;
        /// <summary>
        /// Parameter objects are shared between commands. Setting a Value once affects every
        /// command that holds that parameter.
        /// </summary>
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramObjectId;
        private readonly SQLiteParameter _paramStatus;
        private readonly SQLiteParameter _paramCheckId;
        private readonly SQLiteParameter _paramDescription;
        private readonly SQLiteParameter _paramPartId;
        private readonly SQLiteParameter _paramModelPartId;
        
        /// <summary>
        /// Next free integer ids; each starts at 0 and increases by one per new entry.
        /// </summary>
        private int _modelPartCtx;
        private int _checkDescriptionCtx;
        private int _checksCtx;

        /// <summary>
        /// Check text and model-part Guid are cached against their assigned ids until
        /// BuildRelations writes them out.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, int> _checkMap = new System.Collections.Generic.Dictionary<string, int>();
        private readonly System.Collections.Generic.Dictionary<Guid, int> _modelPartMap = new System.Collections.Generic.Dictionary<Guid, int>();

        public BimModelCheckResultUpdater(SQLiteConnection connection)
        {
            _checksCommand = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [checks] (id, object_id, part_id, check_id, status) VALUES (?, ?, ?, ?, ?)",
            };

            _partsCommand = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [modelPartRelation] (id, part_id) VALUES (?, ?)",
            };
            
            _descriptionCommand = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [checkDescription] (id, description) VALUES (?, ?)",
            };

            _paramId = new SQLiteParameter{ DbType = DbType.Int32 };
            _paramCheckId = new SQLiteParameter { DbType = DbType.Int32 };
            _paramPartId = new SQLiteParameter { DbType = DbType.Int32 };
            _paramObjectId = new SQLiteParameter { DbType = DbType.Guid };
            _paramModelPartId = new SQLiteParameter { DbType = DbType.Guid };
            _paramStatus = new SQLiteParameter { DbType = DbType.Int16 };
            _paramDescription = new SQLiteParameter { DbType = DbType.String };
            
            // The "?" placeholders are positional, so the order of these Add calls must match the
            // column order in each command text.
            _checksCommand.Parameters.Add(_paramId);
            _checksCommand.Parameters.Add(_paramObjectId);
            _checksCommand.Parameters.Add(_paramPartId);
            _checksCommand.Parameters.Add(_paramCheckId);
            _checksCommand.Parameters.Add(_paramStatus);
            
            _partsCommand.Parameters.Add(_paramPartId);
            _partsCommand.Parameters.Add(_paramModelPartId);
            
            _descriptionCommand.Parameters.Add(_paramCheckId);
            _descriptionCommand.Parameters.Add(_paramDescription);
        }

        /// <summary>
        /// Sets all five shared parameters on every call, so values left over from BuildRelations
        /// or from earlier calls never leak into a row. Example: ("A", part P1), then ("B", P1)
        /// gives rows (0, _, 0, 0, _) and (1, _, 0, 1, _).
        /// </summary>
        public void InsertOrUpdate(string check, IBimModelCheckResult result)
        {
            _paramId.Value = _checksCtx;
            _paramObjectId.Value = result.TargetNodeId.NodeId;
            _paramPartId.Value = GetPartId(result.TargetNodeId.ModelPartId);
            _paramCheckId.Value = GetDescription(check);
            _paramStatus.Value = result.Status;
            _checksCommand.ExecuteNonQuery();
            
            // The counter advances only after the command returns, so an insert that throws does
            // not use up an id.
            _checksCtx++;
        }

        /// <summary>
        /// Writes every cached id mapping. Entries cached after this call are written only if it is
        /// called again.
        /// </summary>
        public void BuildRelations()
        {
            foreach (var pair in _checkMap)
            {
                _paramCheckId.Value = pair.Value;
                _paramDescription.Value = pair.Key;
                _descriptionCommand.ExecuteNonQuery();
            }

            foreach (var pair in _modelPartMap)
            {
                // The integer part id binds to the id column and the Guid binds to part_id,
                // following the order of the parameters.
                _paramPartId.Value = pair.Value;
                _paramModelPartId.Value = pair.Key;
                _partsCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the cached id for a check text, or assigns the next one. Example: "A", "B", "A"
        /// yields 0, 1, 0.
        /// </summary>
        private int GetDescription(string description)
        {
            if (!_checkMap.TryGetValue(description, out int result))
            {
                _checkMap[description] = _checkDescriptionCtx;
                result = _checkDescriptionCtx;
                _checkDescriptionCtx++;
            }

            return result;
        }
        
        /// <summary>
        /// Same lookup as GetDescription, keyed by model-part Guid. Example: P1, P2, P1 yields 0,
        /// 1, 0.
        /// </summary>
        private int GetPartId(Guid modelPartId)
        {
            if (!_modelPartMap.TryGetValue(modelPartId, out int result))
            {
                _modelPartMap[modelPartId] = _modelPartCtx;
                result = _modelPartCtx;
                _modelPartCtx++;
            }

            return result;
        }
        
        public void Dispose()
        {
            _checksCommand.Dispose();
            _partsCommand.Dispose();
            _descriptionCommand.Dispose();
        }
    }
}
