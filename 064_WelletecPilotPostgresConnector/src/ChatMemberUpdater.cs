/*
 * Writes one chat membership row per call. A new chat and person pair is inserted; an existing
 * pair has its admin, deleted, notifiable and viewer-only flags and its update time overwritten.
 * The constructor builds the seven parameters once and attaches them to the inherited command.
 * UpdateAsync copies a member's fields into them and runs the command. Every call rewrites the
 * same parameter objects, so calls on one instance must be awaited one after another.
 */
using System.Data;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Npgsql;
using DChatMember = Welletec.Pilot.DataClasses.DChatMember;

namespace Welletec.Pilot.PostgresConnector
{
    public class ChatMemberUpdater : DisposableCommandBase, IChatMembersUpdater
    {
        /// <summary>
        /// The conflict target (chat_id, person_id) makes the pair the identity of a membership, so
        /// a repeat for the same pair updates that row in place. This command never deletes a row;
        /// removal is recorded through is_deleted.
        /// </summary>
        private const string COMMAND = "insert INTO chat_members (chat_id, person_id, is_admin, is_deleted, is_notifiable, date_updated, is_viewer_only) " + 
                                       "VALUES (@chatId, @personId, @isAdmin, @isDeleted, @isNotifiable, @dateUpdated, @isViewerOnly) on conflict (chat_id, person_id) " + 
                                       " do update set is_admin = excluded.is_admin, " +
                                       "is_deleted = excluded.is_deleted, " +
                                       "is_notifiable = excluded.is_notifiable, " +
                                       "date_updated = excluded.date_updated, " +
                                       "is_viewer_only = excluded.is_viewer_only;";

        /// <summary>
        /// Each parameter is created once and kept, so UpdateAsync only assigns values instead of
        /// rebuilding the command.
        /// </summary>
        private readonly NpgsqlParameter _paramChatId;
        private readonly NpgsqlParameter _paramPersonId;
        private readonly NpgsqlParameter _paramIsAdmin;
        private readonly NpgsqlParameter _paramIsDeleted;
        private readonly NpgsqlParameter _paramIsNotifiable;
        private readonly NpgsqlParameter _paramIsViewerOnly;
        private readonly NpgsqlParameter _paramDateUpdated;

        public ChatMemberUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramChatId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@chatId" };
            _paramPersonId = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@personId" };
            _paramIsAdmin = new NpgsqlParameter { DbType = DbType.Boolean, ParameterName = "@isAdmin" };
            _paramIsDeleted = new NpgsqlParameter { DbType = DbType.Boolean, ParameterName = "@isDeleted" };
            _paramIsNotifiable = new NpgsqlParameter { DbType = DbType.Boolean, ParameterName = "@isNotifiable" };
            _paramIsViewerOnly = new NpgsqlParameter { DbType = DbType.Boolean, ParameterName = "@isViewerOnly" };
            _paramDateUpdated = new NpgsqlParameter { DbType = DbType.DateTime, ParameterName = "@dateUpdated" };            
            // Npgsql matches these by name against the @ placeholders, so the order of the Add
            // calls does not have to follow the column list.
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramIsAdmin);
            _command.Parameters.Add(_paramIsDeleted);
            _command.Parameters.Add(_paramIsNotifiable);
            _command.Parameters.Add(_paramDateUpdated);
            _command.Parameters.Add(_paramIsViewerOnly);
        }

        public async Task UpdateAsync(DChatMember chatMember)
        {
            _paramChatId.Value = chatMember.ChatId;
            _paramPersonId.Value = chatMember.PersonId;
            _paramIsAdmin.Value = chatMember.IsAdmin;
            _paramIsDeleted.Value = chatMember.IsDeleted;
            _paramIsNotifiable.Value = chatMember.IsNotifiable;
            // On conflict the stored date_updated is replaced by this value unconditionally, even
            // when it is earlier than the stored one.
            _paramDateUpdated.Value = chatMember.DateUpdatedUtc;
            _paramIsViewerOnly.Value = chatMember.IsViewerOnly;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
