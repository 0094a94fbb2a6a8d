/*
 * Holds a database's state in process only, with protobuf tags 1 to 3 for the state, the name and
 * the reason.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using ProtoBuf;

namespace Welletec.Pilot.Server
{
    [ProtoContract]
    public struct DatabaseStateValue : IDatabaseStateValue
    { 
        public DatabaseStateValue(string databaseName)
        {
            DatabaseName = databaseName;
            Value = DatabaseState.Unknown;
            Reason = null;
        }

        [ProtoMember(1)]
        public DatabaseState Value { get; private set; }

        [ProtoMember(2)]
        public string DatabaseName { get; set; }

        [ProtoMember(3)]
        public string Reason { get; private set; }

        /// <summary>
        /// dbName and notify are ignored: the stored name stays as it was built, and nothing is
        /// published.
        /// </summary>
        public void SetValue(DatabaseState value, string dbName, bool notify, string reason)
        {
            Value = value;
            Reason = reason;
        }
    }
}
