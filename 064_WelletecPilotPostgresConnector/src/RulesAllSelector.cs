/*
 * Loads every row of rules and deserializes each one into a DRule. It returns a new list, which is
 * empty when the table has no rows.
 */
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Npgsql;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class RulesAllSelector: DisposableCommandBase
    {
        /// <summary>
        /// The description column is read as serialized rule bytes: each value is cast to byte[]
        /// and deserialized, so a NULL or a non-binary value fails the cast.
        /// </summary>
        private const string COMMAND = "SELECT description FROM rules";

        public RulesAllSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
        }

        public async Task<IReadOnlyList<DRule>> SelectAsync()
        {
            using var reader = await _command.ExecuteReaderAsync();
            var result = new List<DRule>();

            while (await reader.ReadAsync())
            {
                result.Add(Deserialize((byte[])reader.GetValue(0)));
            }

            return result;
        }

        private DRule Deserialize(byte[] bytes)
        {
            using var stream = new MemoryStream(bytes);

            return ProtoSerializer.Deserialize<DRule>(stream);
        }
    }
}
