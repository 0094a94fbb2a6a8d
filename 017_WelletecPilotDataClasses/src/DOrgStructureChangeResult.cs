/*
 * Carries the people and organisation units changed by one org-structure operation as a protobuf
 * contract.
 */
using System.Collections.Generic;
using ProtoBuf;
namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DOrgStructureChangeResult
    {
        public DOrgStructureChangeResult()
        {
            ChangedPeople = new List<DPerson>();
            ChangedOrgUnits = new List<DOrganisationUnit>();
        }

        /// <summary>
        /// Stores the caller's lists by reference without copying, so both sides share them, and a
        /// null argument stays null.
        /// </summary>
        public DOrgStructureChangeResult(List<DPerson> changedPeople, List<DOrganisationUnit> changedOrgUnits)
        {
            ChangedPeople = changedPeople;
            ChangedOrgUnits = changedOrgUnits;
        }

        [ProtoMember(1)]
        public List<DPerson> ChangedPeople { get; }

        [ProtoMember(2)]
        public List<DOrganisationUnit> ChangedOrgUnits { get; }
    }
}
