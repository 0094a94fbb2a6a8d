/*
 * Contracts for changes to people and organisation units and for people syncs, each request naming
 * its database at tag 1. People changes arrive as a list of DPersonChange, and unit changes as one
 * DOrganisationUnitChangeset. A sync either lists PersonIds or, in DDatabaseAllPeopleSyncRequest,
 * names only the database. DOrgStructureChangeResponse returns the changed people and units.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DPeopleChangeRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public List<DPersonChange> Changes { get; set; } = new List<DPersonChange>();
    }

    [ProtoContract]
    public sealed class DOrganisationUnitsChangeRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public DOrganisationUnitChangeset Changeset { get; set; }
    }

    [ProtoContract]
    public sealed class DDatabasePeopleSyncRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }

        [ProtoMember(2)]
        public List<int> PersonIds { get; set; } = new List<int>();
    }

    [ProtoContract]
    public sealed class DDatabaseAllPeopleSyncRequest
    {
        [ProtoMember(1)]
        public DDatabaseRequest Database { get; set; }
    }

    [ProtoContract]
    public sealed class DOrgStructureChangeResponse
    {
        /// <summary>
        /// Both lists start empty, so a response that lacks changes of one kind deserializes to an
        /// empty list, not null.
        /// </summary>
        [ProtoMember(1)]
        public List<DPerson> ChangedPeople { get; set; } = new List<DPerson>();

        [ProtoMember(2)]
        public List<DOrganisationUnit> ChangedOrganisationUnits { get; set; } = new List<DOrganisationUnit>();
    }
}
