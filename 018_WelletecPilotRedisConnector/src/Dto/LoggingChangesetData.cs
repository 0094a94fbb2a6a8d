/*
 * Protobuf message pairing a DChangesetData with an IP address string; it is the item type of the
 * stream returned by RedisConnection.GetChangesetStream.
 */
using Welletec.Pilot.DataClasses;
using ProtoBuf;

namespace Welletec.Pilot.RedisConnector.Dto
{
    [ProtoContract]
    public class LoggingChangesetData
    {
        public LoggingChangesetData()
        {
        }
        
        public LoggingChangesetData(DChangesetData changesetData, string ipAddress)
        {
            ChangesetData = changesetData;
            IPAddress = ipAddress;
        }
        
        [ProtoMember(1)]
        public DChangesetData ChangesetData { get; }
        
        [ProtoMember(2)]
        public string IPAddress { get; }
    }
}
