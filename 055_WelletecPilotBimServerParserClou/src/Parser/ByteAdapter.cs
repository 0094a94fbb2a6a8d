using Aardvark.Data.Points;
using Aardvark.Base;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Welletec.Pilot.BimServer.ParserCloudPoints.Parser
{
    /// <summary>
    /// Stores one byte per point. The source is chosen in a fixed order: intensities, then the grey
    /// average of the colours, then the default colour's alpha.
    /// </summary>
    internal sealed class ByteAdapter : PointDataAdapterBase<byte>
    {
        /// <summary>
        /// This must match the one byte that each WriteElement call writes and each ReadElement
        /// call consumes, or buffer offsets drift.
        /// </summary>
        public override int PointDataSize => 1;

        public override PointFormat PointDataFormat => PointFormat.I8;

        /// <summary>
        /// The Select results are lazy, so the chunk is read only when the caller enumerates them.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override IEnumerable<byte> GetPointData(Chunk chunk, ushort intensityRange)
        {
            // Scales intensities from 0..intensityRange to 0..255. For example, with a range of
            // 1000 the coefficient is 0.255, so 1000 maps to 255 and 500 maps to 127.
            var intensityCoeff = 255f / intensityRange;

            // Если указаны интенсивности, их используем
            if(chunk.HasIntensities)
                return chunk.Intensities.Select(i => (byte)(i * intensityCoeff));

            // Если указаны цвета, то вычисляем среднюю серую интенсивность
            if(chunk.HasColors)
                return chunk.Colors.Select(c => (byte)((c.R + c.G + c.B) / 3));

            // В противном случае, используем интенсивность по умолчанию
            return Enumerable.Repeat(DefaultColor.A, chunk.Count);
        }

        /// <summary>Чтение данных из потока</summary>
        /// <param name="reader">Поток чтения</param>
        /// <returns>Данные из потока с текущей позиции</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override byte ReadElement(BinaryReader reader) => reader.ReadByte();

        /// <summary>Запись данных в поток</summary>
        /// <param name="writer">Поток записи</param>
        /// <param name="data">Данные для записи</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void WriteElement(BinaryWriter writer, byte data) => writer.Write(data);
        
        /// <summary>
        /// Чтение данных из буфера
        /// </summary>
        /// <param name="rawData">Буфер</param>
        /// <param name="offset">Текущая позиция в буфере</param>
        /// <returns>Данные из буфера с текущей позиции</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override byte ReadElement(byte[] rawData, ref int offset) => rawData[offset++];

        /// <summary>
        /// Записывает данные в байтовый буфер по смещению с сдвигом смещения на единицу
        /// </summary>
        /// <param name="data">Данные для записи</param>
        /// <param name="rawData">Буфер для записи</param>
        /// <param name="offset">Текущая позиция в буфере</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void WriteElement(byte data, byte[] rawData, ref int offset) => rawData[offset++] = data;
    }
}
