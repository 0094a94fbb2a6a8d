/*
 * Reports the last organisation unit change id under protobuf-net tag 2; tag 1 is unused here.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class OrganisationUnitChangeset
    {
        [ProtoMember(2)]
        public long LastChangeId { get; }

        /// <summary>
        /// Has no ProtoMember attribute, so it is not serialized; it starts as an empty list and
        /// has no setter.
        /// </summary>
        [Obsolete("Use LastChangeId instead and update organisation units if need")]
        public IEnumerable<DOrganisationUnit> Changed { get; } = new List<DOrganisationUnit>(0);

        public OrganisationUnitChangeset()
        {
        }

        public OrganisationUnitChangeset(long lastChangeId)
        {
            LastChangeId = lastChangeId;
        }
    }
}
