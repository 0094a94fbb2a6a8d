/*
 * Schema version 7 step that stamps every stored reservation with the id of the first stored
 * license. UpdateAsync reads the license rows and parses the first one's XML. It then loads the
 * reservation list through ReadReservationsAsync, which gets the raw Reservation-kind XML from
 * ReadConfigurationAsync. It sets LicenseId on each entry and writes the list back through
 * WriteConfigAsync. When no license row exists, nothing is read or written.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Welletec.Pilot.LicenseCoreShared;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts.Config
{
    class Reservation : IConfigUpdate
    {
        public int Version => 7;

        public async Task UpdateAsync(NpgsqlConnection connection, UpdateConfigDbParameters updateParams)
        {
            using (LicenseSelector licenseSelectCommand = new LicenseSelector(connection))
            {
                var licensesData = await licenseSelectCommand.SelectAsync();
                // With no license there is no id to assign, so the reservation settings are left
                // as they are.
                if (!licensesData.Any())
                    return;
                using (MemoryStream stream = new MemoryStream())
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    // Item1 of the first row holds the license XML text. It is written into a
                    // memory stream because LicenseData.FromXml takes a stream, and it parses the
                    // text under the "pilot-license" root name.
                    await writer.WriteAsync(licensesData.First().Item1);
                    // The flush pushes the buffered text into the stream, and rewinding lets the
                    // parser start from the first byte; without either step, FromXml would see no
                    // data.
                    await writer.FlushAsync();
                    stream.Position = 0;
                    var license = LicenseData.FromXml(stream, "pilot-license");
                    // The license is parsed before the reservations are read, so a license that
                    // fails to parse stops the step before anything is changed. If no Reservation
                    // settings are stored, this yields an empty list, and the write below stores
                    // an empty serialized list.
                    var currentReservation = await ReadReservationsAsync(connection);

                    foreach (var reservation in currentReservation)
                    {
                        reservation.LicenseId = license.Id;
                    }
                    await WriteConfigAsync(connection, currentReservation);
                }
            }
        }


        /// <summary>
        /// Serializes the whole list and replaces the Reservation-kind settings with the resulting
        /// bytes.
        /// </summary>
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

        private static async Task<List<DReservation>> ReadReservationsAsync(NpgsqlConnection connection)
        {
            string CurrentReservations = await ReadConfigurationAsync(connection);
            if (CurrentReservations == null)
            {
                return new List<DReservation>();
            }
            var s = new XmlSerializer(typeof(List<DReservation>));

            using (var reader = new StringReader(CurrentReservations))
            {
                return (List<DReservation>) s.Deserialize(reader);
            }
        }
    }
}
