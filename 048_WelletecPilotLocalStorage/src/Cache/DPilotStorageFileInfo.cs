/*
 * A protobuf-serialized record of per-file flags: whether the file is full, its base file id and
 * whether it is frozen, plus one obsolete flag that is kept only for its wire tag.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.LocalStorage.Cache
{
    [ProtoContract]
    public class DPilotStorageFileInfo
    {
        /// <summary>
        /// The ProtoMember numbers are the wire tags of stored data, so changing or reusing them
        /// changes how existing records are read.
        /// </summary>
        [ProtoMember(1)]
        public bool IsFull { get; set; }

        [ProtoMember(2)]
        public Guid BaseFileId { get; set; }

        [ProtoMember(3)]
        public bool IsFrozen { get; set; }

        [Obsolete]
        [ProtoMember(4)]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Copies only the three live fields. The obsolete IsDeleted is left at its default of
        /// false in the copy.
        /// </summary>
        public DPilotStorageFileInfo Clone()
        {
            var clone = new DPilotStorageFileInfo()
            {
                IsFull = IsFull,
                BaseFileId = BaseFileId,
                IsFrozen = IsFrozen
            };
            return clone;
        }
    }
}
