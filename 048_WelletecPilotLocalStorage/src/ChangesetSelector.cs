/*
 * Loads one changeset with the ids of the objects it changed, folding the joined changeset_list
 * and changeset_values rows into a single DChangeset.
 */
using System;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    class ChangesetSelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public ChangesetSelector(SQLiteConnection connection)
        {
            // The LEFT JOIN gives one row per value row, or one row with a NULL object_id when
            // there are none. That NULL fails the Guid? cast and is skipped, which leaves Changed
            // empty.
            _command = new SQLiteCommand(connection)
            {
                CommandText = @"SELECT
                                    changeset_list.[id],
                                    changeset_list.[identity],
                                    changeset_values.[object_id]
                                FROM [changeset_list]
                                LEFT JOIN[changeset_values] ON [changeset_values].[id] == [changeset_list].[id]
                                WHERE changeset_list.[id] = ?"
            };
            _paramId = new SQLiteParameter { DbType = System.Data.DbType.Int64 };
                        
            _command.Parameters.Add(_paramId);
        }

        public DChangeset Select(long id)
        {
            _paramId.Value = id;

            using (var reader = _command.ExecuteReader())
            {
                // Rows arrive one per object, and Id and Identity are taken from the first row.
                // For changeset 5 with objects A and B, rows (5, X, A) and (5, X, B) give Changed
                // = [A, B].
                if (reader.Read())
                {
                    var result = new DChangeset { Id = reader.GetInt64(0), Identity = reader.GetGuid(1) };
                    var guid = reader.GetValue(2) as Guid?;
                    if (guid != null) result.Changed.Add(guid.Value);

                    while (reader.Read())
                    {
                        guid = reader.GetValue(2) as Guid?;
                        if (guid != null) result.Changed.Add(guid.Value);
                    }

                    return result;
                }
            }

            // No row means no changeset has this id, so null is returned.
            return null;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
