/*
 * Tests whether the famediator table exists by querying sqlite_master through the connection pool.
 */
using System.Data.SQLite;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Welletec.Pilot.Server
{
    internal class FAMediatorChecker : DisposableCommandQuery
    {
        private const string COMMAND = @"SELECT name FROM sqlite_master WHERE type='table' AND name='famediator'";
                                                   

        public FAMediatorChecker(IConnectionPool connectionPool) : base(connectionPool, COMMAND) { }

        /// <summary>
        /// The list holds the single name 'famediator' when the table exists and is empty
        /// otherwise, so callers use its count as the answer; views or indexes of that name are
        /// excluded by type='table'.
        /// </summary>
        public async Task<IReadOnlyList<object>> CheckAsync()
        {
            return await _connectionPool
                .ExecuteCommandAsync(_command, 
                async () =>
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
