/*
 * Inserts user actions as rows of the SQLite `user_actions` table through one reusable command
 * bound to a connection supplied by the caller. The constructor prepares the `INSERT` text and one
 * typed parameter per column. Each `InsertUserAction` call then normalizes the action, overwrites
 * the parameter values, re-attaches the parameters and executes a single insert. Because the
 * command and parameters are fields shared by every call, calls on one instance have to run one
 * after another. `Dispose` releases only the command; the connection stays with whoever opened it.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Text;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.Security;

namespace Welletec.Pilot.Server.Journal.DAL
{
    public class UserActionWriter : IDisposable
    {
        /// <summary>
        /// Created once in the constructor on the caller's connection and reused for every insert.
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
        private readonly SQLiteParameter _paramPluginAdditional;

        public UserActionWriter(SQLiteConnection connection)
        {
            // The named placeholders here must match the `ParameterName` values set below, one for
            // each of the eleven columns.
            _command = new SQLiteCommand(connection)
            {
                CommandText = @"INSERT INTO [user_actions] ([person_id], [ip], [server_date_time], [changeset_id], [event_kind], [object_id], [object_type], [object_title], [additional_info], [error_string], [plugin_additional]) VALUES(
                              @person_id, @ip, @server_date_time, @changeset_id, @event_kind, @object_id, @object_type, @object_title, @additional_info, @error_string, @plugin_additional)"
            };
            // Each parameter gets its type and name once here; `InsertUserAction` only changes its
            // `Value`.
            _paramPerson = new SQLiteParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@person_id"
            };
            _paramIp = new SQLiteParameter
            {
                DbType = DbType.String,
                ParameterName = "@ip"
            };
            _paramServerDateTime = new SQLiteParameter
            {
                DbType = DbType.DateTime,
                ParameterName = "@server_date_time"
            };
            _paramChangesetId = new SQLiteParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@changeset_id"
            };
            _paramEventKind = new SQLiteParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@event_kind"
            };
            _paramObjectId = new SQLiteParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@object_id"
            };
            _paramObjectType = new SQLiteParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@object_type"
            };
            _paramObjectTitle = new SQLiteParameter
            {
                DbType = DbType.String,
                ParameterName = "@object_title"
            };
            // Binary column: the `AdditionalInfo` value of the action is assigned to it as is.
            _paramAdditionalInfo = new SQLiteParameter
            {
                DbType = DbType.Binary,
                ParameterName = "@additional_info"
            };
            _paramErrorString = new SQLiteParameter
            {
                DbType = DbType.String,
                ParameterName = "@error_string"
            };
            // Also binary: the plugin text is turned into bytes in `InsertUserAction` before it is
            // stored here.
            _paramPluginAdditional = new SQLiteParameter
            {
                DbType = DbType.Binary,
                ParameterName = "@plugin_additional"
            };
        }

        public void InsertUserAction(DUserAction userAction)
        {
            // `Normalize` returns the action to use, and the parameter is replaced by it, so every
            // value written below comes from the normalized copy rather than the caller's
            // original.
            userAction = JournalLimits.Normalize(userAction);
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
            // The string is stored as UTF-16 bytes, for example "ab" becomes 4 bytes; a null
            // string stays null instead of becoming an empty array.
            _paramPluginAdditional.Value = userAction.PluginAdditional != null ? Encoding.Unicode.GetBytes(userAction.PluginAdditional) : null;

            // Clearing first keeps exactly these eleven parameters attached, so a second call on
            // the same instance does not add them to the collection again.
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
            _command.Parameters.Add(_paramPluginAdditional);

            // Inserts one row per call; any database error is thrown to the caller.
            _command.ExecuteNonQuery();
        }

        /// <summary>
        /// Only the command is disposed; the connection passed to the constructor is not closed
        /// here.
        /// </summary>
        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
