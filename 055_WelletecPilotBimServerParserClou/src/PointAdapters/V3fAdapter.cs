using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aardvark.Base;
using Aardvark.Data.Points;

namespace Welletec.Pilot.BimServer.ParserCloudPoints.PointAdapters
{
    /// <summary>Point positions as three little-endian floats (12 bytes a point).</summary>
    internal sealed class V3fAdapter : PointDataAdapterBase<V3f>
    {
        public override int PointDataSize => 12;

        /// <summary>Positions are not point data of an output format.</summary>
        public override PointFormat PointDataFormat => throw new NotSupportedException();

        public override IEnumerable<V3f> GetPointData(Chunk chunk, ushort intensityRange) => chunk.Positions.Select(p => (V3f)p);

        public override V3f ReadElement(BinaryReader reader) => new V3f(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

        public override void WriteElement(BinaryWriter writer, V3f data)
        {
            writer.Write(data.X);
            writer.Write(data.Y);
            writer.Write(data.Z);
        }

        public override V3f ReadElement(byte[] rawData, ref int offset)
        {
            var v = new V3f(BitConverter.ToSingle(rawData, offset), BitConverter.ToSingle(rawData, offset + 4), BitConverter.ToSingle(rawData, offset + 8));
            offset += 12;
            return v;
        }

        public override void WriteElement(V3f data, byte[] rawData, ref int offset)
        {
            BitConverter.TryWriteBytes(new Span<byte>(rawData, offset, 4), data.X);
            BitConverter.TryWriteBytes(new Span<byte>(rawData, offset + 4, 4), data.Y);
            BitConverter.TryWriteBytes(new Span<byte>(rawData, offset + 8, 4), data.Z);
            offset += 12;
        }
    }
}
