/*
 * Tells whether the famediator table exists by querying sqlite_master through the connection pool.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class FAMediatorChecker : DisposableCommandQuery
    {
        const string COMMAND = "SELECT name FROM sqlite_master WHERE type='table' AND name='famediator'";

        public FAMediatorChecker(IConnectionPool connectionPool) : base(connectionPool, COMMAND)
        {
        }
        /// <summary>
        /// The list holds the table name once when the table exists and is empty otherwise, because
        /// table names in sqlite_master are unique.
        /// </summary>
        public async Task<IReadOnlyList<object>> CheckAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    var result = new List<object>();

                    while (await reader.ReadAsync())
                    {
                        result.Add(reader.GetValue(0));
                    }

                    return result;
                }
            });
        }
    }
}
