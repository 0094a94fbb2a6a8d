/*
 * Packs a Guid's 128 bits into six numbers, one of 8 bits and five of 24, and writes them as 22
 * base-64 digits from the alphabet below; FromIfcGuid reads the digits back and reverses the same
 * split. Both methods walk the groups in the same order and put the most significant digit of each
 * group first.
 */
using System;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// Converts between a Guid and the 22-character IFC GlobalId text (base 64 with the IFC
    /// alphabet: 2 bits in the first character, 6 in each of the other 21).
    /// </summary>
    public static class IfcGuid
    {
        private const string Alphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        public static string ToIfcGuid(Guid guid)
        {
            var b = guid.ToByteArray();
            var data1 = BitConverter.ToUInt32(b, 0);
            var data2 = BitConverter.ToUInt16(b, 4);
            var data3 = BitConverter.ToUInt16(b, 6);

            var groups = new uint[6];
            // Group 0 is the top byte of data1 and group 1 is its low 24 bits, so data1 0x12345678
            // gives 0x12 and 0x345678; groups 2 to 5 carry the remaining 96 bits, 24 bits each.
            groups[0] = data1 / 16777216;
            groups[1] = data1 % 16777216;
            groups[2] = (uint)(data2 * 256 + data3 / 256);
            groups[3] = (uint)((data3 % 256) * 65536 + b[8] * 256 + b[9]);
            groups[4] = (uint)(b[10] * 65536 + b[11] * 256 + b[12]);
            groups[5] = (uint)(b[13] * 65536 + b[14] * 256 + b[15]);

            var result = new char[22];
            var position = 0;
            for (var i = 0; i < 6; i++)
            {
                // Group 0 takes 2 digits and the rest take 4 (2 + 5 × 4 = 22); digits fill from
                // the right, so group 0 = 18 becomes '0' then 'I' (18 / 64 = 0, 18 % 64 = 18).
                var length = i == 0 ? 2 : 4;
                var value = groups[i];
                for (var digit = length - 1; digit >= 0; digit--)
                {
                    result[position + digit] = Alphabet[(int)(value % 64)];
                    value /= 64;
                }
                position += length;
            }

            return new string(result);
        }

        public static Guid FromIfcGuid(string ifcGuid)
        {
            // No GlobalId (the project's parent in the parsing context's hierarchy) is the empty Guid.
            if (ifcGuid == null)
                return Guid.Empty;
            // Any other length, or a character outside the alphabet, throws ArgumentException.
            if (ifcGuid.Length != 22)
                throw new ArgumentException($"'{ifcGuid}' is not an IFC GlobalId", nameof(ifcGuid));

            var groups = new uint[6];
            var position = 0;
            for (var i = 0; i < 6; i++)
            {
                var length = i == 0 ? 2 : 4;
                uint value = 0;
                for (var digit = 0; digit < length; digit++)
                {
                    var index = Alphabet.IndexOf(ifcGuid[position + digit]);
                    if (index < 0)
                        throw new ArgumentException($"'{ifcGuid}' is not an IFC GlobalId", nameof(ifcGuid));
                    value = value * 64 + (uint)index;
                }
                groups[i] = value;
                position += length;
            }

            var data1 = groups[0] * 16777216 + groups[1];
            var data2 = (ushort)(groups[2] / 256);
            var data3 = (ushort)((groups[2] % 256) * 256 + groups[3] / 65536);
            var data4 = new[]
            {
                (byte)((groups[3] / 256) % 256), (byte)(groups[3] % 256),
                (byte)(groups[4] / 65536), (byte)((groups[4] / 256) % 256), (byte)(groups[4] % 256),
                (byte)(groups[5] / 65536), (byte)((groups[5] / 256) % 256), (byte)(groups[5] % 256)
            };

            // unchecked keeps the bits while reinterpreting the unsigned values as the signed ones
            // this Guid constructor takes.
            return new Guid(unchecked((int)data1), unchecked((short)data2), unchecked((short)data3), data4);
        }
    }
}
