/*
 * Protobuf payload for a person change: who made it, the person's id, and a list of field names
 * with old and new values.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DPersonChangedAdditional
    {
        public DPersonChangedAdditional()
        {
            PersonChangeData = new List<PersonChangeData>();
        }

        [ProtoMember(1)] public string ChangedBy { get; set; }

        [ProtoMember(2)] public int PersonId { get; set; }

        /// <summary>
        /// Get-only, so the list created in the constructor is filled in place rather than
        /// replaced.
        /// </summary>
        [ProtoMember(3)]
        public List<PersonChangeData> PersonChangeData { get; }
    }

    [ProtoContract]
    public class PersonChangeData: IPersonChangeData
    {
        [ProtoMember(1)] public string FieldName { get; set; }
        [ProtoMember(2)] public string OldValue { get; set; }
        [ProtoMember(3)] public string NewValue { get; set; }
    }
}
