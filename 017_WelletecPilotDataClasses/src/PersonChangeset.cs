/*
 * Reports the last person change id under protobuf-net tag 2; tag 1 is unused here.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class PersonChangeset
    {
        [ProtoMember(2)]
        public long LastChangeId { get; }

        /// <summary>
        /// Not serialized, having no ProtoMember attribute; it is an empty list with no setter.
        /// </summary>
        [Obsolete("Use LastChangeId instead and update organisation units if need")]
        public IReadOnlyList<DPerson> Changed { get; } = new List<DPerson>(0);

        public PersonChangeset()
        {
        }

        public PersonChangeset(long lastChangeId)
        {
            LastChangeId = lastChangeId;
        }
    }
}
