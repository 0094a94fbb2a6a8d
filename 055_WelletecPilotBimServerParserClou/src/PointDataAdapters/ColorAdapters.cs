using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aardvark.Base;
using Aardvark.Data.Points;

namespace Welletec.Pilot.BimServer.ParserCloudPoints.PointDataAdapters
{
    /// <summary>Colour and intensity: B, G, R, I (4 bytes a point; the intensity is kept in A).</summary>
    internal sealed class C4bAdapter : PointDataAdapterBase<C4b>
    {
        public override int PointDataSize => 4;

        public override PointFormat PointDataFormat => PointFormat.BGRI8;

        public override IEnumerable<C4b> GetPointData(Chunk chunk, ushort intensityRange)
        {
            var intensityCoeff = 255f / intensityRange;
            var colors = chunk.HasColors ? chunk.Colors : Enumerable.Repeat(DefaultColor, chunk.Count).ToList();
            if (!chunk.HasIntensities)
                return colors.Select(c => new C4b(c.R, c.G, c.B, DefaultColor.A));
            return colors.Zip(chunk.Intensities, (c, i) => new C4b(c.R, c.G, c.B, (byte)(i * intensityCoeff)));
        }

        public override C4b ReadElement(BinaryReader reader)
        {
            var b = reader.ReadByte();
            var g = reader.ReadByte();
            var r = reader.ReadByte();
            var i = reader.ReadByte();
            return new C4b(r, g, b, i);
        }

        public override void WriteElement(BinaryWriter writer, C4b data)
        {
            writer.Write(data.B);
            writer.Write(data.G);
            writer.Write(data.R);
            writer.Write(data.A);
        }

        public override C4b ReadElement(byte[] rawData, ref int offset)
        {
            var c = new C4b(rawData[offset + 2], rawData[offset + 1], rawData[offset], rawData[offset + 3]);
            offset += 4;
            return c;
        }

        public override void WriteElement(C4b data, byte[] rawData, ref int offset)
        {
            rawData[offset++] = data.B;
            rawData[offset++] = data.G;
            rawData[offset++] = data.R;
            rawData[offset++] = data.A;
        }
    }

    /// <summary>Colour only: B, G, R (3 bytes a point).</summary>
    internal sealed class C3bAdapter : PointDataAdapterBase<C3b>
    {
        public override int PointDataSize => 3;

        public override PointFormat PointDataFormat => PointFormat.BGR8;

        public override IEnumerable<C3b> GetPointData(Chunk chunk, ushort intensityRange)
        {
            if (chunk.HasColors)
                return chunk.Colors.Select(c => new C3b(c.R, c.G, c.B));
            return Enumerable.Repeat(new C3b(DefaultColor.R, DefaultColor.G, DefaultColor.B), chunk.Count);
        }

        public override C3b ReadElement(BinaryReader reader)
        {
            var b = reader.ReadByte();
            var g = reader.ReadByte();
            var r = reader.ReadByte();
            return new C3b(r, g, b);
        }

        public override void WriteElement(BinaryWriter writer, C3b data)
        {
            writer.Write(data.B);
            writer.Write(data.G);
            writer.Write(data.R);
        }

        public override C3b ReadElement(byte[] rawData, ref int offset)
        {
            var c = new C3b(rawData[offset + 2], rawData[offset + 1], rawData[offset]);
            offset += 3;
            return c;
        }

        public override void WriteElement(C3b data, byte[] rawData, ref int offset)
        {
            rawData[offset++] = data.B;
            rawData[offset++] = data.G;
            rawData[offset++] = data.R;
        }
    }

    /// <summary>No per-point data (0 bytes a point).</summary>
    internal sealed class NoDataAdapter : PointDataAdapterBase<byte>
    {
        public override int PointDataSize => 0;

        public override PointFormat PointDataFormat => PointFormat.NO_DATA;

        public override IEnumerable<byte> GetPointData(Chunk chunk, ushort intensityRange) => Enumerable.Repeat((byte)0, chunk.Count);

        public override byte ReadElement(BinaryReader reader) => 0;

        public override void WriteElement(BinaryWriter writer, byte data)
        {
        }

        public override byte ReadElement(byte[] rawData, ref int offset) => 0;

        public override void WriteElement(byte data, byte[] rawData, ref int offset)
        {
        }
    }
}
