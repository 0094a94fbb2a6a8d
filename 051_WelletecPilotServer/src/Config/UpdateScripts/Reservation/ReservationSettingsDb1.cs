/*
 * XML list store for reservation settings of any element type. A null or empty name falls back to
 * the default server reservation settings path. Read returns an empty list when the file is
 * missing. When deserialising fails, Read deletes the file and returns an empty list, so a
 * following Save writes an empty list. Save replaces the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Welletec.Pilot.Common;
using ProtoBuf;

namespace Welletec.Pilot.Server.Config.UpdateScripts.Reservation
{
    class ReservationSettingsDb1<T>
    {
        private readonly string _filename;
        public ReservationSettingsDb1(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                filename = SpecialDirectoryProvider.ServerReservationSettingsFilename;
            _filename = filename;
        }

        public void Save(List<T> reservations)
        {
            var xml = new XmlSerializer(typeof(List<T>));
            using (var file = File.Create(_filename))
            {
                xml.Serialize(file, reservations);
            }
        }

        public List<T> Read()
        {
            if (!File.Exists(_filename))
                return new List<T>();
            var xml = new XmlSerializer(typeof(List<T>));
            try
            {
                using (var fileStream = new StreamReader(_filename))
                {
                    return (List<T>)xml.Deserialize(fileStream);
                }
            }
            catch (Exception)
            {
                File.Delete(_filename);
            }
            return new List<T>();
        }
    }
}
