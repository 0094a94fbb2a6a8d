using System.Collections.Generic;
using System.IO;
using Aardvark.Base;
using Aardvark.Data.Points;

namespace Welletec.Pilot.BimServer.ParserCloudPoints
{
    /// <summary>
    /// How one kind of per-point data (colour, intensity, position...) is taken from a parsed chunk
    /// and written to or read from a stream or a byte buffer, PointDataSize bytes a point; ToByteArray/FromByteArray give the
    /// form the parser's temporary store keeps (the count, then the elements).
    /// </summary>
    internal abstract class PointDataAdapterBase<T>
    {
        /// <summary>The colour of points the file gives none for.</summary>
        protected static readonly C4b DefaultColor = new C4b(255, 255, 255, 255);

        public abstract int PointDataSize { get; }

        public abstract PointFormat PointDataFormat { get; }

        /// <summary>One element a point of the chunk; intensities are scaled from 0..intensityRange.</summary>
        public abstract IEnumerable<T> GetPointData(Chunk chunk, ushort intensityRange);

        public abstract T ReadElement(BinaryReader reader);

        public abstract void WriteElement(BinaryWriter writer, T data);

        public abstract T ReadElement(byte[] rawData, ref int offset);

        public abstract void WriteElement(T data, byte[] rawData, ref int offset);

        public byte[] ToByteArray(IEnumerable<T> values)
        {
            var list = values as IReadOnlyCollection<T> ?? new List<T>(values);
            // The count goes first, so elements of no bytes (NoDataAdapter) keep their number.
            var buffer = new byte[sizeof(int) + list.Count * PointDataSize];
            System.BitConverter.TryWriteBytes(new System.Span<byte>(buffer, 0, sizeof(int)), list.Count);
            var offset = sizeof(int);
            foreach (var value in list)
                WriteElement(value, buffer, ref offset);
            return buffer;
        }

        public IEnumerable<T> FromByteArray(byte[] data)
        {
            var count = System.BitConverter.ToInt32(data, 0);
            var result = new List<T>(count);
            var offset = sizeof(int);
            for (var i = 0; i < count; i++)
                result.Add(ReadElement(data, ref offset));
            return result;
        }
    }
}
