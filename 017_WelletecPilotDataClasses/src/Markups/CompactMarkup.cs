/*
 * Defines protobuf-net contracts for markups stored in a compact, versioned form: a collection
 * holds versions, each version pairs a version number with an array of markups, and each markup
 * keeps its geometry, style and content as flat optional fields. The nullable fields are written
 * only when they hold a value. The constructors turn a null array or sequence into an empty array.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace Welletec.Pilot.DataClasses.Markups
{
    [ProtoContract]
    public sealed class CompactMarkup
    {
        [ProtoMember(1)] public int Id;
        [ProtoMember(2)] public int Page;
        [ProtoMember(3)] public MarkupSubtype Subtype;
        [ProtoMember(4)] public GeometryKind Geometry;
        [ProtoMember(5)] public float X;
        [ProtoMember(6)] public float Y;
        [ProtoMember(7)] public float W;
        [ProtoMember(8)] public float H;
        [ProtoMember(9)] public float X2;
        [ProtoMember(10)] public float Y2;
        /// <summary>
        /// IsPacked writes all the floats as one length-delimited block rather than one tag per
        /// value.
        /// </summary>
        [ProtoMember(11, IsPacked = true)] public float[] Points;
        [ProtoMember(12)] public byte? LineEndings;
        [ProtoMember(13, IsRequired = false)] public MarkupTextDecorationKind? TextDecorationKind;
        /// <summary>
        /// ZigZag encoding keeps small negative values such as -1 to one byte, where a plain varint
        /// would take ten.
        /// </summary>
        [ProtoMember(14, DataFormat = DataFormat.ZigZag)] public int? ColorRgb;
        [ProtoMember(15, DataFormat = DataFormat.ZigZag)] public int? BackgroundRgb;
        [ProtoMember(16, IsRequired = false)] public MarkupLineStyle? LineStyle;
        [ProtoMember(17)] public float? StrokeWidth;
        [ProtoMember(18, IsRequired = false)] public byte[] ImageBytes;
        [ProtoMember(19, IsRequired = false)] public string TextContent;
        [ProtoMember(20, IsRequired = false)] public byte? Flags;
    }

    [ProtoContract]
    public sealed class CompactMarkupCollection
    {
        public CompactMarkupCollection()
        {
            Versions = new CompactMarkupVersion[0];
        }

        public CompactMarkupCollection(CompactMarkupVersion[] versions)
        {
            // A null argument becomes an empty array, so Versions can be enumerated without a null
            // check.
            Versions = versions ?? new CompactMarkupVersion[0];
        }

        [ProtoMember(1)] public CompactMarkupVersion[] Versions { get; }
    }

    [ProtoContract]
    public sealed class CompactMarkupVersion
    {
        public CompactMarkupVersion()
        {
            Markups = new CompactMarkup[0];
        }

        public CompactMarkupVersion(long version, IEnumerable<CompactMarkup> markups)
        {
            Version = version;
            // ToArray copies the sequence, so later changes to the source sequence do not reach
            // this version.
            Markups = markups?.ToArray() ?? new CompactMarkup[0];
        }

        [ProtoMember(1)] public long Version { get; }
        [ProtoMember(2)] public CompactMarkup[] Markups { get; }
    }
}
