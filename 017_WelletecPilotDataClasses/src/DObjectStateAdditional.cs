/*
 * Protobuf-serializable message carrying a single ObjectState value.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DObjectStateAdditional
    {
        /// <summary>
        /// Tag 1 identifies this field on the wire; renumbering breaks existing data.
        /// </summary>
        [ProtoMember(1)]
        public ObjectState State { get; set; }
    }
}
