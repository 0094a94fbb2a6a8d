/*
 * Pairs the before and after state of one organisation unit; the parameterless constructor leaves
 * both sides null.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DOrganisationUnitChangeData
    {
        public DOrganisationUnitChangeData()
        {
        }

        public DOrganisationUnitChangeData(DOrganisationUnit old, DOrganisationUnit @new)
        {
            Old = old;
            New = @new;
        }
        
        [ProtoMember(1)]
        public DOrganisationUnit Old { get; }

        [ProtoMember(2)]
        public DOrganisationUnit New { get; }
    }
}
