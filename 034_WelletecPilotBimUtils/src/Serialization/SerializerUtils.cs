/*
 * Writes and reads ints, uints, Guids, and float, uint and double arrays at a caller-held offset
 * in a byte array, with numbers in little-endian order. Readers must be called in the same order
 * and with the same types as the writers, because nothing in the buffer marks where a value ends
 * or what type it has.
 */
using System;
using System.Buffers.Binary;

namespace Welletec.Pilot.BimUtils.Serialization
{
    /// <summary>
    /// Little-endian writers and readers over a byte buffer sized by the caller. Each moves the
    /// offset past what it wrote or read. Arrays are a 4-byte length followed by the values; a null
    /// array is written as length 0.
    /// </summary>
    public static class SerializerUtils
    {
        public static void WriteInt(byte[] bytes, int value, ref int offset)
        {
            // AsSpan(offset) or the write throws when fewer than 4 bytes remain, and offset then
            // stays unchanged.
            BinaryPrimitives.WriteInt32LittleEndian(bytes.AsSpan(offset), value);
            offset += 4;
        }

        public static int ReadInt(byte[] bytes, ref int offset)
        {
            var value = BinaryPrimitives.ReadInt32LittleEndian(bytes.AsSpan(offset));
            offset += 4;
            return value;
        }

        public static void WriteUint(byte[] bytes, uint value, ref int offset)
        {
            BinaryPrimitives.WriteUInt32LittleEndian(bytes.AsSpan(offset), value);
            offset += 4;
        }

        public static uint ReadUint(byte[] bytes, ref int offset)
        {
            var value = BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(offset));
            offset += 4;
            return value;
        }

        public static void WriteGuid(byte[] bytes, Guid value, ref int offset)
        {
            // Writes the same 16-byte layout Guid.ToByteArray gives; AsSpan(offset, 16) throws
            // first if the buffer is too short.
            value.TryWriteBytes(bytes.AsSpan(offset, 16));
            offset += 16;
        }

        public static Guid ReadGuid(byte[] bytes, ref int offset)
        {
            var value = new Guid(bytes.AsSpan(offset, 16));
            offset += 16;
            return value;
        }

        public static void WriteFloatArray(byte[] bytes, float[] values, ref int offset)
        {
            // A null array writes length 0, so it reads back as an empty array, not null; n floats
            // take 4 + 4n bytes.
            var length = values?.Length ?? 0;
            WriteInt(bytes, length, ref offset);
            for (var i = 0; i < length; i++)
            {
                BinaryPrimitives.WriteSingleLittleEndian(bytes.AsSpan(offset), values[i]);
                offset += 4;
            }
        }

        public static float[] ReadFloatArray(byte[] bytes, ref int offset)
        {
            // The length comes from the buffer itself. A negative value makes the allocation
            // throw, and a value larger than the remaining bytes throws when a read runs past the
            // end.
            var length = ReadInt(bytes, ref offset);
            var values = new float[length];
            for (var i = 0; i < length; i++)
            {
                values[i] = BinaryPrimitives.ReadSingleLittleEndian(bytes.AsSpan(offset));
                offset += 4;
            }
            return values;
        }

        public static void WriteUintArray(byte[] bytes, uint[] values, ref int offset)
        {
            var length = values?.Length ?? 0;
            WriteInt(bytes, length, ref offset);
            for (var i = 0; i < length; i++)
                WriteUint(bytes, values[i], ref offset);
        }

        public static uint[] ReadUintArray(byte[] bytes, ref int offset)
        {
            var length = ReadInt(bytes, ref offset);
            var values = new uint[length];
            for (var i = 0; i < length; i++)
                values[i] = ReadUint(bytes, ref offset);
            return values;
        }

        public static void WriteDoubleArray(byte[] bytes, double[] values, ref int offset)
        {
            var length = values?.Length ?? 0;
            WriteInt(bytes, length, ref offset);
            // Doubles take 8 bytes each, so writing [1.5, 2.0] moves offset by 4 + 2 × 8 = 20.
            for (var i = 0; i < length; i++)
            {
                BinaryPrimitives.WriteDoubleLittleEndian(bytes.AsSpan(offset), values[i]);
                offset += 8;
            }
        }

        public static double[] ReadDoubleArray(byte[] bytes, ref int offset)
        {
            var length = ReadInt(bytes, ref offset);
            var values = new double[length];
            for (var i = 0; i < length; i++)
            {
                values[i] = BinaryPrimitives.ReadDoubleLittleEndian(bytes.AsSpan(offset));
                offset += 8;
            }
            return values;
        }
    }
}
