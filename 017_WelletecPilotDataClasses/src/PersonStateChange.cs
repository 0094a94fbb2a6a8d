/*
 * Reports a person going online or offline in a named database, with the person's integer id.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class PersonStateChange
    {
        [ProtoMember(1)]
        public int PersonId { get; set; }

        [ProtoMember(2)]
        public bool IsOnline { get; set; }

        [ProtoMember(3)]
        public string DatabaseName { get; set; }
    }
}
