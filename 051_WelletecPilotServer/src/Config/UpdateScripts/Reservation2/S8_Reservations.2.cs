/*
 * Version 8 step: gives every stored reservation a new Id and turns its single OrganisationUnitId
 * into a one-element OrganisationUnitIds list, then writes the list back. The nested
 * ReservationSettingsDb reads and writes this step's own DReservation type as XML in
 * reservationSettings.xml, in the configuration directory. A file it cannot read is logged and
 * deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using log4net;

namespace Welletec.Pilot.Server.Config.UpdateScripts.Reservation2
{
    /// <summary>
    /// Same fields and field numbers as the version 7 record, declared again in this namespace for
    /// this step.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class DReservation
    {
        [ProtoBuf.ProtoMember(1)]
        public Guid DatabaseId { get; set; }

        [ProtoBuf.ProtoMember(2)]
        public int ProductId { get; set; }

        [ProtoBuf.ProtoMember(3)]
        public int OrganisationUnitId { get; set; }

        [ProtoBuf.ProtoMember(4)]
        public int Amount { get; set; }

        [ProtoBuf.ProtoMember(5)]
        public string OrganisationUnitTitle { get; set; }

        [ProtoBuf.ProtoMember(6)]
        public bool IsLastLeaf { get; set; }

        [ProtoBuf.ProtoMember(7)]
        public Guid LicenseId { get; set; }

        [ProtoBuf.ProtoMember(8)]
        public List<int> OrganisationUnitIds { get; set; }

        [ProtoBuf.ProtoMember(9)]
        public Guid Id { get; set; }


        /// <summary>
        /// Equality is decided by Id only, after a reference check.
        /// </summary>
        public override bool Equals(object obj)
        {
            var dReservation = obj as DReservation;
            if (dReservation == null)
                return false;

            if (dReservation == this)
                return true;

            return Id == dReservation.Id;
        }

        public override int GetHashCode()
        {
            return ((DatabaseId.GetHashCode() * 397 ^ ProductId) * 397 ^ Id.GetHashCode()) * 397 ^ OrganisationUnitIds.GetHashCode();
        }
    }

    internal class S8_Reservations : ConfigurationUpdateScript
    {
        public override int Version => 8;

        public override void Update(UpdateParameters updateParams)
        {
            var dir = updateParams.Directory;

            var settings = new ReservationSettingsDb(Path.Combine(dir, "reservationSettings.xml"));
            var reservations = settings.Read();
            foreach (var dReservation in reservations)
            {
                // Each run assigns fresh ids, replacing whatever Id the record held before.
                dReservation.Id = Guid.NewGuid();
                // Any earlier list is replaced; for example, OrganisationUnitId 12 becomes the
                // list [12].
                dReservation.OrganisationUnitIds = new List<int>();
                dReservation.OrganisationUnitIds.Add(dReservation.OrganisationUnitId);
            }
            // The list is saved even when it is empty, which creates the file if it was missing.
            settings.Save(reservations);
        }

        class ReservationSettingsDb
        {
            private readonly string _filename;
            /// <summary>
            /// Used only to log read failures.
            /// </summary>
            private readonly ILog _log = LogManager.GetLogger(typeof(ReservationSettingsDb));

            public ReservationSettingsDb(string filename)
            {
                if (string.IsNullOrEmpty(filename))
                    filename = Common.SpecialDirectoryProvider.ServerReservationSettingsFilename;

                _filename = filename;
            }

            public void Save(List<DReservation> reservations)
            {
                var serializer = new XmlSerializer(typeof(List<DReservation>));
                // File.Create replaces any existing content of the file.
                using (var stream = File.Create(_filename))
                {
                    serializer.Serialize(stream, reservations);
                }
            }

            /// <summary>
            /// Если файла нет, то pustoy list
            /// </summary>
            public List<DReservation> Read()
            {
                // When the file does not exist, an empty list is returned.
                if (!File.Exists(_filename))
                    return new List<DReservation>();

                var serializer = new XmlSerializer(typeof(List<DReservation>));
                try
                {
                    using (var stream = new StreamReader(_filename))
                    {
                        return serializer.Deserialize(stream) as List<DReservation>;
                    }
                }
                catch (Exception ex)
                {
                    // The failing method and the exception are logged before the file is deleted
                    // and an empty list is returned.
                    _log.Error(MethodBase.GetCurrentMethod(), ex);
                    File.Delete(_filename);
                }

                return new List<DReservation>();
            }
        }
    }
}
