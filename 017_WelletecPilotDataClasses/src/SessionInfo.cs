/*
 * Holds a session Guid, integer license type and organisation name, serialized by protobuf-net
 * under field numbers 1–3.
 */
using ProtoBuf;
using System;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class SessionInfo
    {
        /// <summary>
        /// Values are matched by these numbers, so renumbering breaks reading previously serialized
        /// data.
        /// </summary>
        [ProtoMember(1)]
        public Guid SessionId { get; set; }

        [ProtoMember(2)]
        public int LicenseType { get; set; }
        
        [ProtoMember(3)]
        public string LicensedOrganisationName { get; set; }
    }
}
