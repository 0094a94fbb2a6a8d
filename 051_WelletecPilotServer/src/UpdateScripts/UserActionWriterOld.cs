/*
 * Inserts journal rows into user_actions through one prepared INSERT command that is reused for
 * every call. The ten parameters are built once with fixed names and types. InsertUserAction fills
 * their values from a DUserAction, re-attaches them and runs the command synchronously. No id
 * column is written, so SQLite assigns it. Dispose releases only the command, and the connection
 * passed in stays with the caller.
 */
using System;
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    public class UserActionWriterOld : IDisposable
    {
        /// <summary>
        /// Created once per writer and bound to the connection given to the constructor; every
        /// insert goes through it.
        /// </summary>
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramPerson;
        private readonly SQLiteParameter _paramIp;
        private readonly SQLiteParameter _paramServerDateTime;
        private readonly SQLiteParameter _paramChangesetId;
        private readonly SQLiteParameter _paramEventKind;
        private readonly SQLiteParameter _paramObjectId;
        private readonly SQLiteParameter _paramObjectType;
        private readonly SQLiteParameter _paramObjectTitle;
        private readonly SQLiteParameter _paramAdditionalInfo;
        private readonly SQLiteParameter _paramErrorString;

        public UserActionWriterOld(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = @"INSERT INTO [user_actions] ([person_id], [ip], [server_date_time], [changeset_id], [event_kind], [object_id], [object_type], [object_title], [additional_info], [error_string]) VALUES(
                              @person_id, @ip, @server_date_time, @changeset_id, @event_kind, @object_id, @object_type, @object_title, @additional_info, @error_string)"
            };

            // Each parameter's DbType is fixed here; only Value changes between inserts.
            _paramPerson = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@person_id" };
            _paramIp = new SQLiteParameter { DbType = DbType.String, ParameterName = "@ip" };
            _paramServerDateTime = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@server_date_time" };
            _paramChangesetId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@changeset_id" };
            _paramEventKind = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@event_kind" };
            _paramObjectId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@object_id" };
            _paramObjectType = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@object_type" };
            _paramObjectTitle = new SQLiteParameter { DbType = DbType.String, ParameterName = "@object_title" };
            _paramAdditionalInfo = new SQLiteParameter { DbType = DbType.Binary, ParameterName = "@additional_info" };
            _paramErrorString = new SQLiteParameter { DbType = DbType.String, ParameterName = "@error_string" };
        }

        public void InsertUserAction(DUserAction userAction)
        {
            // All ten values are overwritten on each call, so nothing from the previous row
            // carries over into this insert.
            _paramPerson.Value = userAction.PersonId;
            _paramIp.Value = userAction.Ip;
            _paramServerDateTime.Value = userAction.ServerDateTime;
            _paramChangesetId.Value = userAction.ChangesetId;
            _paramEventKind.Value = userAction.EventKind;
            _paramObjectId.Value = userAction.ObjectId;
            _paramObjectType.Value = userAction.ObjectTypeId;
            _paramObjectTitle.Value = userAction.ObjectTitle;
            _paramAdditionalInfo.Value = userAction.AdditionalInfo;
            _paramErrorString.Value = userAction.ErrorString;

            // Clearing first keeps the collection at exactly these ten parameters however often
            // the method runs; without it, each call would add further copies under the same
            // names.
            _command.Parameters.Clear();
            _command.Parameters.Add(_paramPerson);
            _command.Parameters.Add(_paramIp);
            _command.Parameters.Add(_paramServerDateTime);
            _command.Parameters.Add(_paramChangesetId);
            _command.Parameters.Add(_paramEventKind);
            _command.Parameters.Add(_paramObjectId);
            _command.Parameters.Add(_paramObjectType);
            _command.Parameters.Add(_paramObjectTitle);
            _command.Parameters.Add(_paramAdditionalInfo);
            _command.Parameters.Add(_paramErrorString);
            // Runs synchronously and writes one row per call, so an async caller's loop waits here
            // for each insert.
            _command.ExecuteNonQuery();
        }

        /// <summary>
        /// Leaves the connection open; only the command created in the constructor is released.
        /// </summary>
        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
