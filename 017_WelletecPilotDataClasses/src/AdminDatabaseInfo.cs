/*
 * Describes one database for administration as a protobuf-net contract: identity, size, version,
 * language, state with error and reason text, location, connection strings and file archives. The
 * numbered ProtoMember tags fix the wire format, so renumbering or reusing a tag breaks reading
 * data written before. Clone builds its copy through AssignTo.
 */
using System.Collections.Generic;
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class AdminDatabaseInfo
    {
        public AdminDatabaseInfo()
        {
            // Created up front so AssignTo can call Clear and AddRange on a new copy without a
            // null check.
            FileArchives = new List<DFileArchiveInfo>();
        }

        [ProtoMember(1)]
        public string Name { get; set; }

        [ProtoMember(2)]
        public long DatabaseSize { get; set; }

        [ProtoMember(3)]
        public long Version { get; set; }

        [ProtoMember(4)]
        public string Language { get; set; }

        [ProtoMember(5)]
        public DatabaseState State { get; set; }

        [ProtoMember(6)]
        public string InitializingError { get; set; }

        [ProtoMember(7)]
        public Guid Id { get; set; }

        [ProtoMember(8)]
        public string DatabaseLocation { get; set; }

        [ProtoMember(9)]
        public List<DFileArchiveInfo> FileArchives { get; set; }

        [ProtoMember(10)]
        public string PostgresConnectionString { get; set; }

        [ProtoMember(11)]
        public string RedisConnectionString { get; set; }

        [ProtoMember(12)]
        public string StateReason { get; set; }

        public AdminDatabaseInfo Clone()
        {
            var copy = new AdminDatabaseInfo();
            AssignTo(copy);
            return copy;
        }

        /// <summary>
        /// Copies every property except FileArchives by plain assignment, so strings and the Guid
        /// end up shared or duplicated as values.
        /// </summary>
        private void AssignTo(AdminDatabaseInfo other)
        {
            other.Name = Name;
            other.DatabaseSize = DatabaseSize;
            other.Version = Version;
            other.Language = Language;
            other.State = State;
            other.InitializingError = InitializingError;
            other.Id = Id;
            other.DatabaseLocation = DatabaseLocation;

            other.PostgresConnectionString = PostgresConnectionString;
            other.RedisConnectionString = RedisConnectionString;
            other.StateReason = StateReason;

            // The copy gets its own list holding the same DFileArchiveInfo objects, so editing an
            // archive through either object shows in both; a null FileArchives on either side
            // makes these calls throw.
            other.FileArchives.Clear();
            other.FileArchives.AddRange(FileArchives);
        }
    }
}
