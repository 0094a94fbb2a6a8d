/*
 * Maps third-party identifier strings to message ids in the third_party_info table.
 * ThirdPartyInserter records a pair on a caller's connection, and ThirdPartySelector looks the
 * message id up through the connection pool. The selector returns Guid.Empty when no row matches,
 * so callers test for that value instead of catching an exception.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Messages
{
    internal class ThirdPartySelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramThirdPartyInfo;

        public ThirdPartySelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand
            {
                CommandText = "SELECT [messageId]  FROM  " +
                              "[third_party_info] WHERE [third_party_info] = @third_party_info;"
            };
            _paramThirdPartyInfo = new SQLiteParameter
            {
                DbType = DbType.String,
                ParameterName = "@third_party_info"
            };
            _command.Parameters.Add(_paramThirdPartyInfo);
        }

        /// <summary>
        /// Only the first matching row is read, so if several rows hold the same string, one of
        /// them is returned. A null id is bound as SQL NULL, which = never matches, so the result
        /// is Guid.Empty.
        /// </summary>
        public async Task<Guid> ExecuteAsync(string thirdPartyId)
        {
            _paramThirdPartyInfo.Value = thirdPartyId;
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    if (!await reader.ReadAsync())
                    {
                        return Guid.Empty;
                    }
                    return (Guid) reader["messageId"];
                }
            });
        }

        public void Dispose()
        {
            _command?.Dispose();
        }
    }

    internal class ThirdPartyInserter : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramMessageId;
        private readonly SQLiteParameter _paramThirdPartyInfo;

        public ThirdPartyInserter(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [third_party_info] (third_party_info, messageId) VALUES (@third_party_info, @messageId);"
            };
            _paramMessageId = new SQLiteParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@messageId"
            };
            _paramThirdPartyInfo = new SQLiteParameter
            {
                DbType = DbType.String,
                ParameterName = "@third_party_info"
            };

            _command.Parameters.Add(_paramMessageId);
            _command.Parameters.Add(_paramThirdPartyInfo);
        }

        /// <summary>
        /// The values go into shared parameter objects, so the command must finish before the next
        /// call changes them.
        /// </summary>
        public async Task ExecuteAsync(Guid messageId, string thirdPartyId)
        {
            _paramMessageId.Value = messageId;
            _paramThirdPartyInfo.Value = thirdPartyId;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
