/*
 * Deletes rows from the [annotationCorrespondenceHistory] table by their Guid key. One command and
 * its single positional parameter are built once, reset on each call, and kept until Dispose.
 */
using System;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    class AnnotationCorrespondenceHistoryDeleter : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramIdentity;

        public AnnotationCorrespondenceHistoryDeleter(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "DELETE FROM [annotationCorrespondenceHistory] WHERE [key] = ?"
            };
            _paramIdentity = new SQLiteParameter { DbType = System.Data.DbType.Guid };
            _command.Parameters.Add(_paramIdentity);
        }

        public void Delete(Guid id)
        {
            // The lone ? in the statement binds to this parameter. A key with no matching row
            // deletes nothing, and the call still completes normally.
            _paramIdentity.Value = id;
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
