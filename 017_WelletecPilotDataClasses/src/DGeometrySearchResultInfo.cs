/*
 * One geometry search hit as a protobuf-net contract: a named thumbnail as raw bytes, the matched
 * object id, a total count, and two coordinate pairs, X/Y and the upper-left LeftUpX/LeftUpY.
 */
using System;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DGeometrySearchResultInfo : INGeometrySearchResultInfo
    {
        [ProtoMember(1)]
        public string ThumbName { get; set; }

        [ProtoMember(2)]
        public byte[] Thumbnail { get; set; }

        [ProtoMember(3)]
        public Guid ObjectId { get; set; }

        [ProtoMember(4)]
        public int Total { get; set; }

        [ProtoMember(5)]
        public double X { get; set; }

        [ProtoMember(6)]
        public double Y { get; set; }

        [ProtoMember(7)]
        public double LeftUpX { get; set; }

        [ProtoMember(8)]
        public double LeftUpY { get; set; }
    }
}
