/*
 * Names one changed database for protobuf-net.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DatabaseChangeset
    {
        [ProtoMember(1)]
        public string Changed { get; }

        public DatabaseChangeset()
        {
            // Defaults to an empty string instead of null; the other constructor stores
            // databaseName unchanged.
            Changed = string.Empty;
        }

        public DatabaseChangeset(string databaseName)
        {
            Changed = databaseName;
        }
    }
}
