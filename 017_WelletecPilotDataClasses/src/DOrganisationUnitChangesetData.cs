/*
 * Describes an organisation-unit change as an updated unit and a created unit, each null until
 * set, and tagged with an Id.
 */
using ProtoBuf;
using System;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DOrganisationUnitChangesetData
    {
        [ProtoMember(1)]
        public Guid Id { get; private set; }

        [ProtoMember(2)]
        public DOrganisationUnit Updated { get; set; }

        [ProtoMember(3)]
        public DOrganisationUnit Created { get; set; }

        /// <summary>
        /// Each new instance gets its own freshly generated Guid.
        /// </summary>
        public DOrganisationUnitChangesetData()
        {
            Id = Guid.NewGuid();
        }
    }
}
