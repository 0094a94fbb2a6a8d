/*
 * Returns the first column of the next row as a long, or 0 when no row remains or the value is not
 * a long.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    public static class SQLiteCommandHelper
    {
        public static async Task<long> ToLongAsync(this DbDataReader reader)
        {
            if (!await reader.ReadAsync())
                return default(long);
            return reader.GetValue(0) as long? ?? default(long);
        }
    }
}
