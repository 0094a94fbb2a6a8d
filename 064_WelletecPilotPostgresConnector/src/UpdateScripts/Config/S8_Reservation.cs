/*
 * Schema version 8 step that reshapes each stored reservation. Each one gets a newly generated Id,
 * and its single OrganisationUnitId is copied into a fresh OrganisationUnitIds list.
 * ReadReservationsAsync deserializes the Reservation-kind XML, or returns an empty list when none
 * is stored. UpdateAsync rewrites the entries in memory, and WriteConfigAsync serializes the list
 * and replaces the stored settings.
 */
using Npgsql;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts.Config
{
    class S8_Reservation : IConfigUpdate
    {
        public int Version => 8;

        public async Task UpdateAsync(NpgsqlConnection connection, UpdateConfigDbParameters updateParams)
        {
            var reservations = await ReadReservationsAsync(connection);
            foreach (var reservation in reservations)
            {
                // A new Guid is drawn on every run, so running the step twice gives the
                // reservations different ids each time.
                reservation.Id = System.Guid.NewGuid();
                // Any previous list is discarded. For example, OrganisationUnitId 42 ends up as
                // OrganisationUnitIds [42].
                reservation.OrganisationUnitIds = new List<int>();
                reservation.OrganisationUnitIds.Add(reservation.OrganisationUnitId);
            }
            await WriteConfigAsync(connection, reservations);
        }

        private static async Task WriteConfigAsync(NpgsqlConnection connection, List<DReservation> reservations)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                var xmlSerializer = new XmlSerializer(typeof(List<DReservation>));
                xmlSerializer.Serialize(stream, reservations);
                stream.Position = 0;
                using (ConfigurationUpdater configUpdaterCommand = new ConfigurationUpdater(connection))
                {
                    await configUpdaterCommand.UpdateAsync(stream.ToArray(), SettingsKind.Reservation);
                }
            }
        }

        private static async Task<List<DReservation>> ReadReservationsAsync(NpgsqlConnection connection)
        {
            string currentReservations = await ReadConfigurationAsync(connection);
            // No stored Reservation settings means an empty list, which UpdateAsync then writes
            // back as an empty serialized list.
            if (currentReservations == null)
            {
                return new List<DReservation>();
            }
            var s = new XmlSerializer(typeof(List<DReservation>));

            using (var reader = new StringReader(currentReservations))
            {
                return (List<DReservation>)s.Deserialize(reader);
            }
        }

        private static async Task<string> ReadConfigurationAsync(NpgsqlConnection connection)
        {
            using (var selectConfigCommand = new ConfigurationSelector(connection))
            {
                string xml = await selectConfigCommand.SelectAsync(SettingsKind.Reservation);
                if (xml == null)
                    return null;

                using (var reader = new StringReader(xml))
                {
                    return await reader.ReadToEndAsync();
                }
            }
        }
    }
}
