/*
 * Describes one user as six strings plus a list of strings, all serialized with protobuf-net. The
 * list is the only member with setup code, done in the constructor.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class AdUser
    {
        [ProtoMember(1)]
        public string Sid { get; set; }

        [ProtoMember(2)]
        public string Name { get; set; }

        [ProtoMember(3)]
        public string DisplayName { get; set; }

        /// <summary>
        /// With no setter, protobuf-net adds deserialized items to the list the constructor
        /// creates. Callers can change its contents but cannot replace it.
        /// </summary>
        [ProtoMember(4)]
        public List<string> OrgUnits { get; }
        
        [ProtoMember(5)]
        public string Email { get; set; }

        [ProtoMember(6)]
        public string Phone { get; set; }
        
        [ProtoMember(7)]
        public string FullName { get; set; }

        public AdUser()
        {
            // Created here so OrgUnits is not null on a newly constructed instance.
            OrgUnits = new List<string>();
        }
    }
}
