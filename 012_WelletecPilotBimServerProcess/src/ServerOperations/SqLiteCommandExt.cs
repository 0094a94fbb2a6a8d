/*
 * Expands a "{root}" placeholder in a command's text into a comma-separated list of numbered
 * parameters, one for each value, and returns the parameters it added.
 */
using System.Data;
using System.Data.SQLite;

namespace Welletec.Pilot.BimServer.Process.ServerOperations
{
    public static class SqLiteCommandExt
    {
        public static SQLiteParameter[] AddArrayParameters<T>(this SQLiteCommand cmd, string paramNameRoot, IEnumerable<T> values, DbType? dbType = null, int? size = null)
        {
            var parameters = new List<SQLiteParameter>();
            var parameterNames = new List<string>();
            var paramNbr = 1;
            foreach (var value in values)
            {
                // Numbering starts at 1. With root "status" and values [2, 5], the names are
                // @status1 and @status2.
                var paramName = $"@{paramNameRoot}{paramNbr++}";
                parameterNames.Add(paramName);

                var p = new SQLiteParameter(paramName, value);
                if (dbType != null) p.DbType = dbType.Value;
                if (size != null) p.Size = size.Value;
                cmd.Parameters.Add(p);
                parameters.Add(p);
            }

            // Every occurrence of the placeholder is replaced. With no values, it becomes an empty
            // string. If the text has no placeholder, the parameters are still added.
            cmd.CommandText = cmd.CommandText.Replace("{" + paramNameRoot + "}", string.Join(",", parameterNames));
            return parameters.ToArray();
        }
    }
}
