/*
 * Holds two integers that protobuf-net serializes as fields 1 and 2.
 */
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DConsumeLicenseActionAdditional
    {
        /// <summary>
        /// Changing these tag numbers breaks reading previously serialized data.
        /// </summary>
        [ProtoMember(1)]
        public int ConsumedCount { get; set; }

        [ProtoMember(2)]
        public int LicenseType { get; set; }
    }
}
