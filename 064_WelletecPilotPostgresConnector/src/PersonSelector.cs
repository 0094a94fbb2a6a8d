/*
 * Loads every person and deserializes the data column of each row into a DPerson; the class
 * implements IPersonSelector. There is no filter or order, so an empty table gives an empty list
 * and rows come back in database order.
 */
using Welletec.Pilot.Common;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class PersonSelector : DisposableCommandBase, IPersonSelector
    {
        private const string COMMAND = "SELECT data FROM people";

        public PersonSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
        }

        public async Task<IReadOnlyList<DPerson>> SelectAsync()
        {
            using (var reader = await _command.ExecuteReaderAsync())
            {
                var result = new List<DPerson>();
                while (await reader.ReadAsync())
                {
                    // A NULL data value fails this cast and stops the whole read with an
                    // exception.
                    result.Add(Deserialize((byte[]) reader.GetValue(0)));
                }

                return result;
            }
        }

        private DPerson Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DPerson>(stream);
            }
        }
    }
}
