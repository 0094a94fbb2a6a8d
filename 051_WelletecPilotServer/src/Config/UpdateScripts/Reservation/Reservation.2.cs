/*
 * Version 7 step: stamps every stored reservation with the id of the current license file, then
 * moves that license file to the licenses location under a name built from its id. If no license
 * file exists, the step does nothing. DReservation is the stored reservation record.
 * ReservationSettingsDb reads and writes a list of these records as XML in
 * reservationSettings.xml, in the configuration directory.
 */
using System;
using System.IO;
using ProtoBuf;
using System.Xml.Serialization;

namespace Welletec.Pilot.Server.Config.UpdateScripts.Reservation
{
    /// <summary>
    /// The protobuf field numbers fix the binary layout; the XmlSerializer used below ignores them
    /// and works from property names.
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
        public System.Collections.Generic.List<int> OrganisationUnitIds { get; set; }

        [ProtoMember(9)]
        public Guid Id { get; set; }

        /// <summary>
        /// Two reservations are equal when they are the same reference or share the same Id.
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

    internal class Reservation : ConfigurationUpdateScript
    {
        public override int Version => 7;

        public override void Update(UpdateParameters updateParams)
        {
            var path = Common.SpecialDirectoryProvider.LicenseFileName;

            if (!File.Exists(path))
            {
                return;
            }

            LicenseCoreShared.LicenseData license;
            using (var stream = File.OpenRead(path))
            {
                // The license is parsed from the open stream, using the root element name
                // "pilot-license".
                license = LicenseCoreShared.LicenseData.FromXml(stream, "pilot-license");
                // The reservation file is read and rewritten while the license stream is still
                // open.
                var settings = new ReservationSettingsDb<DReservation>(Path.Combine(updateParams.Directory, "reservationSettings.xml"));
                // A missing or unreadable reservation file yields an empty list, and the Save
                // below then writes that empty list.
                var reservations = settings.Read();
                foreach (var dReservation in reservations)
                {
                    dReservation.LicenseId = license.Id;
                }

                settings.Save(reservations);
            }

            // The license file is moved only if no file exists under the target name; otherwise it
            // stays at its original path.
            if (!File.Exists(Common.SpecialDirectoryProvider.GetLicensesFileName("License" + license.Id)))
            {
                File.Move(path, Common.SpecialDirectoryProvider.GetLicensesFileName("License" + license.Id));
            }
        }
    }

    /// <summary>
    /// Generic, so that each update step can store its own reservation record type.
    /// </summary>
    internal class ReservationSettingsDb<T>
    {
        private readonly string _filename;

        public ReservationSettingsDb(string filename)
        {
            // A null or empty filename falls back to the server's default reservation settings
            // file.
            if (string.IsNullOrEmpty(filename))
                filename = Common.SpecialDirectoryProvider.ServerReservationSettingsFilename;

            _filename = filename;
        }

        public void Save(System.Collections.Generic.List<T> reservations)
        {
            var serializer = new XmlSerializer(typeof(System.Collections.Generic.List<T>));
            // File.Create replaces any existing content of the file.
            using (var stream = File.Create(_filename))
            {
                serializer.Serialize(stream, reservations);
            }
        }

        /// <summary>
        /// Если файла нет, то pustoy list
        /// </summary>
        public System.Collections.Generic.List<T> Read()
        {
            // When the file does not exist, an empty list is returned.
            if (!File.Exists(_filename))
                return new System.Collections.Generic.List<T>();

            var serializer = new XmlSerializer(typeof(System.Collections.Generic.List<T>));
            try
            {
                using (var stream = new StreamReader(_filename))
                {
                    return serializer.Deserialize(stream) as System.Collections.Generic.List<T>;
                }
            }
            catch (Exception)
            {
                // An unreadable file is deleted and an empty list is returned, so the records it
                // held are gone.
                File.Delete(_filename);
            }

            return new System.Collections.Generic.List<T>();
        }
    }
}
