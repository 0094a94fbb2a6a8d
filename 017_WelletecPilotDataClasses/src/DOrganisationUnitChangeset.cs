/*
 * Groups organisation-unit before/after pairs into one protobuf changeset.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DOrganisationUnitChangeset
    {
        public DOrganisationUnitChangeset()
        {
            Changes = new List<DOrganisationUnitChangeData>();
        }

        /// <summary>
        /// Copies the params array into a new list; an explicit null array throws, while a call
        /// with no arguments binds to the parameterless constructor.
        /// </summary>
        public DOrganisationUnitChangeset(params DOrganisationUnitChangeData[] changes)
        {
            Changes = new List<DOrganisationUnitChangeData>(changes);
        }

        [ProtoMember(1)]
        public List<DOrganisationUnitChangeData> Changes { get; }
    }
}
