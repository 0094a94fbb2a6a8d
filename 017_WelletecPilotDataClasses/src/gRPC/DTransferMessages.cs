/*
 * Messages for moving file content in chunks and for listing the file archive in batches. A
 * download request names a file, a byte offset and a count. Download and upload chunks carry the
 * file id, offset and bytes. DFileUploadPosition answers a position query with the file id and a
 * long offset, and archive listing pages through DFileArchiveItem pairs.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.gRPC
{
    [ProtoContract]
    public sealed class DFileDownloadRequest
    {
        [ProtoMember(1)]
        public Guid FileId { get; set; }

        /// <summary>
        /// Position is a long, so offsets past int.MaxValue (2,147,483,647 bytes) fit, while Count
        /// is an int.
        /// </summary>
        [ProtoMember(2)]
        public long Position { get; set; }

        [ProtoMember(3)]
        public int Count { get; set; }
    }

    [ProtoContract]
    public sealed class DFileDownloadChunk
    {
        [ProtoMember(1)]
        public Guid FileId { get; set; }

        [ProtoMember(2)]
        public long Position { get; set; }

        [ProtoMember(3)]
        public byte[] Buffer { get; set; } = Array.Empty<byte>();
    }

    [ProtoContract]
    public sealed class DFileUploadChunk
    {
        [ProtoMember(1)]
        public Guid FileId { get; set; }

        [ProtoMember(2)]
        public long Position { get; set; }

        [ProtoMember(3)]
        public byte[] Buffer { get; set; } = Array.Empty<byte>();
    }

    [ProtoContract]
    public sealed class DFileUploadResponse
    {
        [ProtoMember(1)]
        public Guid FileId { get; set; }
    }

    [ProtoContract]
    public sealed class DFileUploadPositionRequest
    {
        [ProtoMember(1)]
        public Guid FileId { get; set; }
    }

    [ProtoContract]
    public sealed class DFileUploadPosition
    {
        [ProtoMember(1)]
        public Guid FileId { get; set; }

        [ProtoMember(2)]
        public long Position { get; set; }
    }

    [ProtoContract]
    public sealed class DFileArchiveListRequest
    {
        [ProtoMember(1)]
        public int Count { get; set; }
    }

    [ProtoContract]
    public sealed class DFileArchiveItem
    {
        [ProtoMember(1)]
        public Guid FileId { get; set; }

        [ProtoMember(2)]
        public Guid ObjectId { get; set; }
    }

    [ProtoContract]
    public sealed class DFileArchiveItemBatch
    {
        /// <summary>
        /// Offset and TotalCount are ints that place Items within the whole list; for example,
        /// Offset 200 with 50 Items and TotalCount 260 leaves 10 entries after this batch.
        /// </summary>
        [ProtoMember(1)]
        public int Offset { get; set; }

        [ProtoMember(2)]
        public int TotalCount { get; set; }

        [ProtoMember(3)]
        public List<DFileArchiveItem> Items { get; set; } = new List<DFileArchiveItem>();
    }
}
