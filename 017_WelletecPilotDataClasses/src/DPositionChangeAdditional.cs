/*
 * Protobuf payload for a position change: person and position ids, two flags, the admin login and
 * per-field change entries.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DPositionChangeAdditional
    {
        [ProtoMember(1)] public int PersonId { get; set; }

        [ProtoMember(2)] public int PositionId { get; set; }

        [ProtoMember(3)] public bool IsVice { get; set; }

        [ProtoMember(4)] public bool IsRemoving { get; set; }

        [ProtoMember(5)] public string AdminLogin { get; set; }

        /// <summary>
        /// Has no setter, so the constructor's list is the only one it holds; entries are added to
        /// it, never replaced.
        /// </summary>
        [ProtoMember(6)] public List<AttributeChangeData> OrgUnitChangeData { get; }
        
        public DPositionChangeAdditional()
        {
            OrgUnitChangeData = new List<AttributeChangeData>();
        }
    }
}
