/*
 * Version 8 step that gives each stored reservation its own Id and copies the single
 * OrganisationUnitId into the new OrganisationUnitIds list. It reads and rewrites
 * reservationSettings.xml beside the config through a nested store that behaves like
 * ReservationSettingsDb1 but logs read failures. That store uses the DReservation declared in this
 * namespace. A missing or unreadable file ends up as a file holding an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using log4net;
using ProtoBuf;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server.Config.UpdateScripts.Reservation2
{
    class S8_Reservations : ConfigurationUpdateScript
    {
        public override int Version => 8;

        public override void Update(UpdateParameters updateParams)
        {
            var file = Path.Combine(updateParams.Directory, "reservationSettings.xml");
            var db = new ReservationSettingsDb(file);
            var reservations = db.Read();

            foreach (var reservation in reservations)
            {
                // Each reservation gets a fresh Guid, which from here on is what Equals compares.
                // Example: OrganisationUnitId 12 becomes OrganisationUnitIds [12].
                reservation.Id = Guid.NewGuid();
                reservation.OrganisationUnitIds = new List<int>();
                reservation.OrganisationUnitIds.Add(reservation.OrganisationUnitId);
            }
           
            db.Save(reservations);
        }

        /// <summary>
        /// Nested store whose serializer is bound to this namespace's DReservation.
        /// </summary>
        class ReservationSettingsDb
        {
            private readonly string _filename;
            private readonly ILog _log = LogManager.GetLogger(typeof(ReservationSettingsDb));

            public ReservationSettingsDb(string filename)
            {
                if (string.IsNullOrEmpty(filename))
                    filename = SpecialDirectoryProvider.ServerReservationSettingsFilename;
                _filename = filename;
            }

            public void Save(List<DReservation> reservations)
            {
                var xml = new XmlSerializer(typeof(List<DReservation>));
                using (var file = File.Create(_filename))
                {
                    xml.Serialize(file, reservations);
                }
            }

            public List<DReservation> Read()
            {
                // For a missing file, Update saves this empty list and so creates the file.
                if (!File.Exists(_filename))
                    return new List<DReservation>();
                var xml = new XmlSerializer(typeof(List<DReservation>));
                try
                {
                    using (var fileStream = new StreamReader(_filename))
                    {
                        return (List<DReservation>)xml.Deserialize(fileStream);
                    }
                }
                catch (Exception ex)
                {
                    // The method and exception are logged before the file is deleted; the caller
                    // then gets an empty list.
                    _log.Error(System.Reflection.MethodInfo.GetCurrentMethod(), ex);
                    File.Delete(_filename);
                }
                return new List<DReservation>();
            }
        }
    }

    /// <summary>
    /// Separate type with the same members and protobuf tags as the DReservation in the Reservation
    /// namespace; the serializer in this step is bound to this one.
    /// </summary>
    [ProtoContract]
    public class DReservation
    {
        [ProtoMember(1)]
        public Guid DatabaseId { get; set; }
        [ProtoMember(2)]
        public int ProductId { get; set; }
        [ProtoMember(3)]
        public int OrganisationUnitId { get; set; }
        [ProtoMember(4)]
        public int Amount { get; set; }
        [ProtoMember(5)]
        public string OrganisationUnitTitle { get; set; }
        [ProtoMember(6)]
        public bool IsLastLeaf { get; set; }
        [ProtoMember(7)]
        public Guid LicenseId { get; set; }
        [ProtoMember(8)]
        public List<int> OrganisationUnitIds { get; set; }
        [ProtoMember(9)]
        public Guid Id { get; set; }
        public override bool Equals(object obj)
        {
            var other = obj as DReservation;
            if (other == null) return false;
            if (ReferenceEquals(other, this)) return true;

            return Id == other.Id;
        }

        public override int GetHashCode()
        {
            int hash = DatabaseId.GetHashCode();
            hash = (hash * 397) ^ ProductId;
            hash = (hash * 397) ^ Id.GetHashCode();
            hash = (hash * 397) ^ OrganisationUnitIds.GetHashCode();
            return hash;
        }
    }
}
