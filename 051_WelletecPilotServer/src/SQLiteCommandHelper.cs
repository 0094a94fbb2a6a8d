/*
 * Reads column 0 of the next row as a long; no row, or a non-long value such as DBNull, gives 0.
 */
using System.Data.Common;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    public static class SQLiteCommandHelper
    {
        public static async Task<long> ToLongAsync(this DbDataReader reader)
        {
            return await reader.ReadAsync() ? reader.GetValue(0) as long? ?? 0 : 0;
        }
    }
}
