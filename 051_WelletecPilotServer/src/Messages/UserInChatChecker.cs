using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Messages
{
    /// <summary>
    /// Tells whether a person is an active member of a chat; rows marked is_deleted do not count.
    /// The command and its parameters are shared, so calls on one instance must not overlap.
    /// </summary>
    class UserInChatChecker : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramPersonId;
        private readonly SQLiteParameter _paramChatId;

        public UserInChatChecker(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand
            {
                CommandText =
                    "select 1 from chat_members where chat_id = @chatId and person_id = @personId and is_deleted = 0"
            };
            _paramPersonId = new SQLiteParameter(DbType.Int32) { ParameterName = "@personId" };
            _command.Parameters.Add(_paramPersonId);
            _paramChatId = new SQLiteParameter(DbType.Guid) { ParameterName = "@chatId" };
            _command.Parameters.Add(_paramChatId);
        }

        public async Task<bool> ExecuteAsync(int personId, Guid chatId)
        {
            _paramChatId.Value = chatId;
            _paramPersonId.Value = personId;

            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                   using var reader = await _command.ExecuteReaderAsync();

                   // True when at least one matching row exists; no row gives false.
                   return await reader.ReadAsync();
            });
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
