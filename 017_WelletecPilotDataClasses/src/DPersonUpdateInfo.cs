/*
 * Protobuf message carrying a person id with optional new values for the inactive flag, comment,
 * email, phone and time zone.
 */
using ProtoBuf;
using System;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DPersonUpdateInfo
    {
        [ProtoMember(1)]
        public Guid Id { get; set; }

        [ProtoMember(2)]
        public bool? IsInactive { get; set; }

        [ProtoMember(3)]
        public string Comment { get; set; }

        [ProtoMember(4)]
        public string Email { get; set; }

        [ProtoMember(5)]
        public string Phone { get; set; }

        [ProtoMember(6)]
        public string TimeZone { get; set; }

        public DPersonUpdateInfo()
        {
            // These assignments repeat the defaults; the nullable IsInactive lets the message tell
            // an unset flag apart from false.
            IsInactive = null;  
            Comment =  null;
            Email = null;
            Phone = null;
            TimeZone = null;
        }
    }
}
