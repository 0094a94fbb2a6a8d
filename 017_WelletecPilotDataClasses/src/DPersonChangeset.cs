/*
 * Groups person before/after pairs into one protobuf changeset.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DPersonChangeset
    {
        public DPersonChangeset()
        {
            Changes = new List<DPersonChangeData>();
        }

        /// <summary>
        /// Copies the array into a new list; an explicit null array throws.
        /// </summary>
        public DPersonChangeset(params DPersonChangeData[] changes)
        {
            Changes = new List<DPersonChangeData>(changes);
        }

        [ProtoMember(1)]
        public List<DPersonChangeData> Changes { get; private set; }
    }
}
