/*
 * Stores the reservation list as XML in the config store under SettingsKind.Reservation, using one
 * shared XmlSerializer for List<DReservation>. Save writes the serialized bytes through
 * IConfigDatabaseConnector. Read loads the string back and returns an empty list when nothing is
 * stored or when the XML cannot be deserialized, logging the error in the second case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using log4net;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.PostgresConnector
{
    public class ReservationSettingsDbPg : IReservationSettingsDb
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ReservationSettingsDbPg));
        /// <summary>
        /// Built once in a static field and reused by every Save and Read.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<DReservation>));
        private readonly IConfigDatabaseConnector _connector;

        public ReservationSettingsDbPg(IConfigDatabaseConnector connector)
        {
            _connector = connector;
        }

        public void Save(List<DReservation> reservations)
        {
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, reservations);
                // ToArray copies the whole buffer whatever Position is, so the bytes written do
                // not depend on this rewind.
                stream.Position = 0;
                _connector.WriteConfig(stream.ToArray(), SettingsKind.Reservation);
            }
        }

        public List<DReservation> Read()
        {
            var xml = _connector.ReadConfigString(SettingsKind.Reservation);
            // A missing setting is treated as an empty list, not an error.
            if (xml == null)
                return new List<DReservation>();

            try
            {
                using (var writer = new StringReader(xml))
                {
                    return (List<DReservation>)Serializer.Deserialize(writer);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(MethodBase.GetCurrentMethod(), ex);
            }

            return new List<DReservation>();
        }
    }
}
