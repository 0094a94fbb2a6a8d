/*
 * Protobuf contract pairing a type id with a list of DChange entries, stored as members 1 and 2.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class TemplateValue
    {
        [ProtoMember(1)]
        public int TypeId { get; set; }
        
        [ProtoMember(2)]
        public List<DChange> Changes { get; }

        public TemplateValue()
        {
            // Changes has no setter, so the list created here is the only one this object ever
            // holds.
            Changes = new List<DChange>();
        }
    }
}
