/*
 * A protobuf-serialized record that FileStorageDatabase stores per object id, holding that
 * object's current file id.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.LocalStorage.Cache
{
    [ProtoContract]
    public class DPilotStorageObjectInfo
    {
        [ProtoMember(1)]
        public Guid ActualFileId { get; set; }
    }
}
