/*
 * Fetches messages within a UTC date window, capped at maxCount, by running a range selector on a
 * connection obtained through UseConnectionAsync. Both methods have this same shape and differ
 * only in which selector class they construct.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.PostgresConnector
{
    public partial class MessageStorageReaderPg : IMessageStorageReader, IDisposable
    {
        public Task<List<DMessage>> GetTextMessagesAsync(DateTime dateFromUtc, DateTime dateToUtc, int maxCount)
        {
            return this.UseConnectionAsync(async connection =>
            {
                // The using declaration disposes the selector when the lambda exits, which happens
                // only after the awaited query below has finished.
                using var selector = new MessagesTextRangeSelector(connection);
                return await selector.SelectAsync(dateFromUtc, dateToUtc, maxCount);
            });
        }

        public Task<List<DMessage>> GetMessagesAsync(DateTime dateFromUtc, DateTime dateToUtc, int maxCount)
        {
            return this.UseConnectionAsync(async connection =>
            {
                using var selector = new MessagesAllRangeSelector(connection);
                return await selector.SelectAsync(dateFromUtc, dateToUtc, maxCount);
            });
        }
    }
}
