/*
 * Lists the memberships of one chat that were updated at or after a given moment. Two switches let
 * deleted members and viewer-only members into the result. The command and its four parameters are
 * created once, and each SelectAsync call sets all four values before running. Every row is then
 * mapped through ChatMemberSelector.GetChatMember.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DChatMember = Welletec.Pilot.DataClasses.DChatMember;

namespace Welletec.Pilot.PostgresConnector
{
    public class ChatMembersSelector
        : DisposableCommandBase, IMembersSelector
    {
       private const string COMMAND =
            "select chat_id, person_id, is_admin, is_deleted, is_notifiable, is_viewer_only, date_updated from chat_members where chat_id = @chatId and @dateFrom <= date_updated and (@deleted = true or is_deleted = false) and (@viewers = true or is_viewer_only = false) ";

        private readonly NpgsqlParameter _paramChatId;
        private readonly NpgsqlParameter _paramFromDate;
        private readonly NpgsqlParameter _paramWithDeleted;
        private readonly NpgsqlParameter _paramWithViewers;

        public ChatMembersSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramChatId = new NpgsqlParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@chatId"
            };

            _paramFromDate = new NpgsqlParameter
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateFrom"
            };

            _paramWithDeleted = new NpgsqlParameter
            { 
                DbType = DbType.Boolean,
                ParameterName = "@deleted"
            };
            _paramWithViewers = new NpgsqlParameter
            {
                DbType = DbType.Boolean,
                ParameterName = "@viewers"
            };

            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramFromDate);
            _command.Parameters.Add(_paramWithDeleted);
            _command.Parameters.Add(_paramWithViewers);
        }

        public async Task<List<DChatMember>> SelectAsync(Guid chatId, DateTime dateFromUtc, bool deleted = false, bool withViewers = false)
        {
            // All four values are assigned on every call because the parameters keep their
            // previous values between calls.
            _paramFromDate.Value = dateFromUtc;
            _paramChatId.Value = chatId;
            _paramWithDeleted.Value = deleted;
            _paramWithViewers.Value = withViewers;

            var result = new System.Collections.Generic.List<DChatMember>();
            using (var reader = await _command.ExecuteReaderAsync())
                while (await reader.ReadAsync())
                {
                    var member = ChatMemberSelector.GetChatMember(reader);
                    result.Add(member);
                }

            return result;
        }
    }
}
