/*
 * Inserts one journal entry per call into user_actions, reusing one command and eleven parameter
 * objects created once in the constructor. Each InsertUserActionAsync call normalizes the entry
 * and maps empty Guids and null references to SQL NULL. It then encodes the plugin text as UTF-16
 * bytes, rebinds the parameters and executes the insert. Because the parameters are shared fields,
 * each call on one instance must finish before the next one starts.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core.Security;
using Npgsql;
using System;
using System.Data;
using System.Text;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector.Journal
{
    public class UserActionWriter : DisposableCommandBase
    {
        /// <summary>
        /// Parameter objects shared across calls; only their Value changes per insert.
        /// </summary>
        readonly NpgsqlParameter _paramPerson;
        readonly NpgsqlParameter _paramIp;
        readonly NpgsqlParameter _paramServerDateTime;
        readonly NpgsqlParameter _paramChangesetId;
        readonly NpgsqlParameter _paramEventKind;
        readonly NpgsqlParameter _paramObjectId;
        readonly NpgsqlParameter _paramObjectType;
        readonly NpgsqlParameter _paramObjectTitle;
        readonly NpgsqlParameter _paramAdditionalInfo;
        readonly NpgsqlParameter _paramErrorString;
        readonly NpgsqlParameter _paramPluginAdditional;
        /// <summary>
        /// The column list and VALUES placeholders must stay in the same order and match the
        /// parameter names below. The id column is not supplied here.
        /// </summary>
        const string COMMAND =
@"INSERT INTO user_actions (person_id, ip, server_date_time, changeset_id, event_kind, object_id, object_type, object_title, additional_info, error_string, plugin_additional) VALUES(
                              @person_id, @ip, @server_date_time, @changeset_id, @event_kind, @object_id, @object_type, @object_title, @additional_info, @error_string, @plugin_additional)";

        /// <summary>
        /// Only names and types are set here; values are assigned on each insert.
        /// </summary>
        public UserActionWriter(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramPerson = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@person_id" };
            _paramIp = new NpgsqlParameter { DbType = DbType.String, ParameterName = "@ip" };
            _paramServerDateTime = new NpgsqlParameter { DbType = DbType.DateTime, ParameterName = "@server_date_time" };
            _paramChangesetId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@changeset_id" };
            _paramEventKind = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@event_kind" };
            _paramObjectId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@object_id" };
            _paramObjectType = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@object_type" };
            _paramObjectTitle = new NpgsqlParameter { DbType = DbType.String, ParameterName = "@object_title" };
            _paramAdditionalInfo = new NpgsqlParameter { DbType = DbType.Binary, ParameterName = "@additional_info" };
            _paramErrorString = new NpgsqlParameter { DbType = DbType.String, ParameterName = "@error_string" };
            _paramPluginAdditional = new NpgsqlParameter { DbType = DbType.Binary, ParameterName = "@plugin_additional" };
        }

        public async Task InsertUserActionAsync(DUserAction userAction)
        {
            // The returned object replaces the argument, so every value bound below comes from it.
            userAction = JournalLimits.Normalize(userAction);

            _paramPerson.Value = userAction.PersonId;
            _paramIp.Value = userAction.Ip;
            _paramServerDateTime.Value = userAction.ServerDateTime;

            // Guid.Empty means no changeset and is written as NULL; UserActionSelector maps NULL
            // back to Guid.Empty.
            if(userAction.ChangesetId != Guid.Empty)
                _paramChangesetId.Value = userAction.ChangesetId;
            else 
                _paramChangesetId.Value = DBNull.Value;

            _paramEventKind.Value = (int)userAction.EventKind;

            if (userAction.ObjectId != Guid.Empty)
                _paramObjectId.Value = userAction.ObjectId;
            else
                _paramObjectId.Value = DBNull.Value;

            _paramObjectType.Value = userAction.ObjectTypeId;
            // Null references cannot be bound directly, so they become DBNull.Value.
            _paramObjectTitle.Value = userAction.ObjectTitle ?? (object)DBNull.Value;
            _paramAdditionalInfo.Value = userAction.AdditionalInfo ?? (object)DBNull.Value;
            _paramErrorString.Value = userAction.ErrorString ?? (object)DBNull.Value;

            // UTF-16 (Encoding.Unicode) is the encoding UserActionSelector uses to decode
            // plugin_additional. Changing it on one side alone would garble the text.
            if (userAction.PluginAdditional == null)
                _paramPluginAdditional.Value = DBNull.Value;
            else
                _paramPluginAdditional.Value = Encoding.Unicode.GetBytes(userAction.PluginAdditional);

            // The collection is cleared first, so each call binds the same eleven parameters once.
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
            // No result is read; the affected-row count returned by ExecuteNonQueryAsync is
            // discarded.
            await _command.ExecuteNonQueryAsync();
        }
    }
}
