/*
 * Returns the organisation units and people touched by a combined changeset, plus the id of a
 * created item when there is one.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DPersonOrganisationUnitChangesetResult
    {
        [ProtoMember(1)]
        public List<DOrganisationUnit> OrganisationUnits { get; }

        [ProtoMember(2)]
        public List<DPerson> People { get; }

        [ProtoMember(3)]
        public int? CreatedId { get; set; }

        public DPersonOrganisationUnitChangesetResult()
        {
            OrganisationUnits = new List<DOrganisationUnit>();
            People = new List<DPerson>();
        }

        /// <summary>
        /// Copies both sequences into new lists, and null arguments throw. CreatedId stays null
        /// unless it is set afterwards.
        /// </summary>
        public DPersonOrganisationUnitChangesetResult(IEnumerable<DOrganisationUnit> organisationUnits, IEnumerable<DPerson> people)
        {
            OrganisationUnits = new List<DOrganisationUnit>(organisationUnits);
            People = new List<DPerson>(people);
        }
    }
}
