/*
 * Writes one chat membership row to PostgreSQL as an upsert. The constructor builds the parameter
 * objects once and attaches them to the command inherited from DisposableCommandBase. Each
 * UpdateAsync call only overwrites their values and executes that command. Because the values live
 * in shared fields, calls on one instance must not overlap: each awaited call has to finish before
 * the next one sets new values.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Npgsql;
using NpgsqlTypes;

namespace Welletec.Pilot.PostgresConnector
{
    public class ChatMemberUpdater : DisposableCommandBase, IChatMembersUpdater
    {
        /// <summary>
        /// The pair (chat_id, person_id) is the conflict key. A repeated call for the same member
        /// in the same chat replaces is_admin, is_deleted, is_notifiable, date_updated and
        /// is_viewer_only instead of adding a row, and the key columns themselves never change.
        /// </summary>
        const string COMMAND = "insert INTO chat_members (chat_id, person_id, is_admin, is_deleted, is_notifiable, date_updated, is_viewer_only) VALUES " +
            "(@chatId, @personId, @isAdmin, @isDeleted, @isNotifiable, @dateUpdated, @isViewerOnly) " +
            "on conflict (chat_id, person_id) " +
            " do update set is_admin = excluded.is_admin, is_deleted = excluded.is_deleted, is_notifiable = excluded.is_notifiable, " +
            "date_updated = excluded.date_updated, is_viewer_only = excluded.is_viewer_only;";

        private readonly NpgsqlParameter _paramChatId;
        private readonly NpgsqlParameter _paramPersonId;
        private readonly NpgsqlParameter _paramIsAdmin;
        private readonly NpgsqlParameter _paramIsDeleted;
        private readonly NpgsqlParameter _paramIsNotifiable;
        private readonly NpgsqlParameter _paramIsViewerOnly;
        private readonly NpgsqlParameter _paramDateUpdated;

        /// <summary>
        /// Parameter names must match the @ placeholders in COMMAND. The DbType of each one fixes
        /// how its value is sent, for example PersonId as a 32-bit integer and the chat id as a
        /// Guid.
        /// </summary>
        public ChatMemberUpdater(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramChatId = new NpgsqlParameter { DbType = System.Data.DbType.Guid, ParameterName = "@chatId" };
            _paramPersonId = new NpgsqlParameter { DbType = System.Data.DbType.Int32, ParameterName = "@personId" };
            _paramIsAdmin = new NpgsqlParameter { DbType = System.Data.DbType.Boolean, ParameterName = "@isAdmin" };
            _paramIsDeleted = new NpgsqlParameter { DbType = System.Data.DbType.Boolean, ParameterName = "@isDeleted" };
            _paramIsNotifiable = new NpgsqlParameter { DbType = System.Data.DbType.Boolean, ParameterName = "@isNotifiable" };
            _paramIsViewerOnly = new NpgsqlParameter { DbType = System.Data.DbType.Boolean, ParameterName = "@isViewerOnly" };
            _paramDateUpdated = new NpgsqlParameter { DbType = System.Data.DbType.DateTime, ParameterName = "@dateUpdated" };
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramIsAdmin);
            _command.Parameters.Add(_paramIsDeleted);
            _command.Parameters.Add(_paramIsNotifiable);
            _command.Parameters.Add(_paramDateUpdated);
            _command.Parameters.Add(_paramIsViewerOnly);
        }

        /// <summary>
        /// Copies every field of chatMember into the parameters, with DateUpdatedUtc going to
        /// date_updated, then runs the upsert as one statement.
        /// </summary>
        public async Task UpdateAsync(DChatMember chatMember)
        {
            _paramChatId.Value = chatMember.ChatId;
            _paramPersonId.Value = chatMember.PersonId;
            _paramIsAdmin.Value = chatMember.IsAdmin;
            _paramIsDeleted.Value = chatMember.IsDeleted;
            _paramIsNotifiable.Value = chatMember.IsNotifiable;
            _paramDateUpdated.Value = chatMember.DateUpdatedUtc;
            _paramIsViewerOnly.Value = chatMember.IsViewerOnly;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
