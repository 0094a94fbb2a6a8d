/*
 * Holds seven string values as a protobuf-net contract, with no logic or validation, so any
 * property may be null.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class ActiveDirectoryAttributesMapping
    {
        [ProtoMember(1)]
        public string AccountName { get; set; }

        [ProtoMember(2)]
        public string DisplayName { get; set; }

        [ProtoMember(3)]
        public string DistinguishedName { get; set; }

        [ProtoMember(4)]
        public string Mail { get; set; }

        [ProtoMember(5)]
        public string Phone { get; set; }


        /// <summary>
        /// The ProtoMember numbers, not the property names, identify fields in serialized data, so
        /// renumbering or reusing one breaks reading data already written.
        /// </summary>
        [ProtoMember(6)]
        public string AccountLock { get; set; }

        [ProtoMember(7)]
        public string FullName { get; set; }
    }
}
