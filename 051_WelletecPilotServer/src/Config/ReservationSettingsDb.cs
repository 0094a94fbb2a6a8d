/*
 * Stores the reservation list as XML in one file, rewriting the whole file on each save and
 * reading it back in full. A missing file reads as an empty list. A file that fails to deserialize
 * is logged, deleted and also read as empty, so the next save starts a new file.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using DReservation = Welletec.Pilot.PostgresConnector.UpdateScripts.Config.DReservation;
using Welletec.Pilot.Server.Core;
using log4net;
using Serializer = System.Xml.Serialization.XmlSerializer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace Welletec.Pilot.Server.Config
{
    public class ReservationSettingsDb : IReservationSettingsDb
    {
        private readonly string _filename;
        private static readonly ILog Log = LogManager.GetLogger(typeof(ReservationSettingsDb));
        /// <summary>
        /// Built once for List&lt;DReservation&gt; and shared by all instances.
        /// </summary>
        private static readonly Serializer Serializer = new Serializer(typeof(List<DReservation>));

        public ReservationSettingsDb(string filename)
        {
            // A null or empty filename falls back to the server's default reservation settings
            // path.
            if (string.IsNullOrEmpty(filename))
                filename = SpecialDirectoryProvider.ServerReservationSettingsFilename;
            _filename = filename;
        }

        public void Save(List<DReservation> reservations)
        {
            // File.Create truncates an existing file before writing.
            using (var fs = File.Create(_filename))
                Serializer.Serialize(fs, reservations);
        }

        public List<DReservation> Read()
        {
            if (!File.Exists(_filename))
                return new List<DReservation>();

            try
            {
                using (var sr = new StreamReader(_filename))
                {
                    return (List<DReservation>) Serializer.Deserialize(sr);
                }
            }
            catch (Exception e)
            {
                Log.Error(MethodBase.GetCurrentMethod(), e);
                File.Delete(_filename);
            }

            return new List<DReservation>();
        }
    }
}
