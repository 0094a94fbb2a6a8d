/*
 * Persists the reservation list as a single XML file through one shared XmlSerializer. Save
 * overwrites the file with the full list. Read returns an empty list when the file is missing or
 * cannot be parsed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using log4net;
using System.Reflection;
using log4net.Repository.Hierarchy;

namespace Welletec.Pilot.Server.Config
{
    public class ReservationSettingsDb : IReservationSettingsDb
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ReservationSettingsDb));
        private readonly string _filename;
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<DReservation>));

        public ReservationSettingsDb(string filename)
        {
            // A null or empty name falls back to the server's default reservation settings file.
            if (string.IsNullOrEmpty(filename))
                filename = SpecialDirectoryProvider.ServerReservationSettingsFilename;

            _filename = filename;
        }

        public void Save(List<DReservation> reservations)
        {
            // File.Create truncates any existing file, so each save replaces the previous contents
            // entirely.
            using (var stream = File.Create(_filename))
                Serializer.Serialize(stream, reservations);
        }

        public List<DReservation> Read()
        {
            if (!File.Exists(_filename))
                return new List<DReservation>();
            try
            {
                using (var stream = new StreamReader(_filename))
                    return (List<DReservation>)Serializer.Deserialize(stream);
            }
            catch (Exception ex)
            {
                // An unparseable file is logged and then deleted. Its reservations are lost, and
                // the next save starts from an empty list.
                Log.Error(MethodBase.GetCurrentMethod(), ex);
                File.Delete(_filename);
            }

            return new List<DReservation>();
        }
    }
}
