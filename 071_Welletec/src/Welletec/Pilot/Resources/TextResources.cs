/*
 * Keeps 41 strings as one scrambled byte array that the static constructor restores in place,
 * before any member of the class can run. Each accessor maps an index to a fixed byte range and
 * returns the cached string, or calls DecodeString to read that range as UTF-8 and store it in
 * StringCache under the same index. The ranges follow each other with no gaps, each offset being
 * the previous offset plus its length, and the last one ends at 1146, the array length. The cache
 * is filled lazily with no locking, so two threads may both decode a slice; given unchanged data
 * they write equal strings.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Licensing
{
    /// <summary>
    /// The layout attribute only affects how instances are marshalled, and the class declares only
    /// static members, so there is no instance data for it to arrange.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class TextResources
    {
        /// <summary>
        /// These bytes are stored in scrambled form and are only valid as UTF-8 after the static
        /// constructor has run. Editing one string means scrambling the new bytes with the same
        /// position-based key and shifting the offsets of every later accessor. Lengths count
        /// bytes, not characters, so a character that UTF-8 encodes as several bytes takes several
        /// positions.
        /// </summary>
        internal static byte[] StringData = new byte[1146]
        {
            146, 157, 153, 144, 158, 153, 201, 204, 143, 154, 197, 151, 145, 138, 144, 151, 216, 139, 149, 129, 
            220, 221, 133, 144, 211, 134, 212, 130, 213, 213, 209, 215, 178, 187, 176, 235, 202, 250, 252, 225, 
            235, 224, 225, 245, 227, 227, 164, 233, 243, 248, 253, 247, 237, 250, 188, 244, 246, 215, 229, 225, 
            250, 254, 247, 244, 158, 142, 140, 201, 130, 134, 143, 136, 140, 144, 133, 193, 175, 169, 170, 149, 
            147, 151, 151, 141, 211, 147, 149, 158, 151, 157, 131, 148, 164, 164, 181, 190, 175, 178, 158, 168, 
            162, 186, 169, 128, 173, 167, 181, 173, 179, 180, 129, 189, 170, 180, 182, 188, 176, 171, 140, 140, 
            150, 131, 148, 128, 159, 185, 162, 176, 88, 88, 77, 120, 106, 102, 66, 91, 67, 79, 73, 69, 6, 127, 
            105, 105, 26, 105, 107, 120, 30, 84, 89, 68, 28, 15, 98, 98, 119, 124, 81, 76, 92, 106, 100, 124, 
            107, 49, 48, 64, 109, 103, 117, 109, 115, 116, 58, 126, 42, 102, 36, 54, 83, 112, 120, 104, 126, 102, 
            99, 47, 42, 82, 108, 101, 5, 5, 13, 7, 26, 81, 23, 92, 31, 95, 79, 36, 30, 23, 11, 11, 31, 21, 12, 
            71, 66, 47, 66, 6, 64, 14, 76, 94, 38, 73, 72, 36, 116, 48, 123, 52, 114, 96, 29, 115, 126, 7, 16, 
            127, 61, 115, 57, 121, 117, 31, 8, 103, 98, 27, 13, 99, 41, 102, 45, 109, 121, 19, 5, 107, 150, 226, 
            198, 223, 203, 221, 223, 200, 243, 157, 219, 151, 219, 155, 139, 236, 212, 205, 221, 203, 205, 218, 
            237, 131, 142, 247, 142, 202, 129, 202, 136, 154, 206, 181, 180, 166, 220, 220, 205, 198, 231, 250, 
            214, 224, 234, 242, 225, 187, 252, 250, 251, 237, 241, 237, 229, 241, 251, 240, 245, 255, 229, 242, 
            210, 252, 134, 142, 155, 133, 135, 140, 137, 131, 145, 134, 164, 128, 146, 134, 162, 132, 147, 151, 
            157, 157, 222, 139, 147, 221, 155, 157, 153, 133, 214, 155, 157, 150, 175, 165, 187, 172, 130, 166, 
            175, 168, 172, 176, 165, 225, 175, 180, 228, 166, 181, 169, 170, 172, 174, 171, 185, 185, 159, 166, 
            188, 165, 191, 250, 184, 188, 73, 78, 70, 90, 75, 15, 95, 88, 82, 83, 79, 83, 82, 7, 77, 86, 26, 84, 
            86, 85, 71, 31, 90, 82, 64, 19, 96, 120, 115, 27, 20, 101, 72, 66, 69, 53, 92, 92, 77, 70, 103, 122, 
            86, 96, 106, 114, 97, 59, 38, 86, 119, 125, 107, 115, 105, 110, 44, 99, 99, 66, 101, 37, 113, 83, 0, 
            40, 50, 59, 38, 26, 0, 10, 85, 18, 89, 14, 39, 14, 19, 74, 20, 18, 31, 22, 11, 27, 12, 14, 2, 33, 19, 
            53, 27, 54, 36, 27, 36, 24, 5, 32, 22, 25, 11, 36, 9, 54, 21, 38, 55, 116, 116, 10, 15, 99, 33, 53, 
            103, 22, 44, 105, 11, 48, 56, 96, 24, 111, 23, 32, 222, 248, 153, 255, 247, 192, 245, 226, 228, 234, 
            229, 142, 147, 226, 206, 243, 195, 243, 235, 219, 248, 234, 249, 243, 227, 245, 129, 233, 133, 223, 
            193, 253, 189, 186, 191, 199, 212, 205, 250, 192, 177, 231, 211, 247, 211, 239, 194, 206, 242, 208, 
            205, 235, 238, 169, 236, 237, 199, 254, 195, 251, 216, 174, 196, 209, 161, 167, 143, 191, 186, 217, 
            158, 218, 148, 200, 129, 148, 148, 166, 138, 151, 174, 158, 153, 156, 167, 188, 165, 188, 199, 180, 
            147, 168, 161, 130, 152, 198, 191, 242, 163, 128, 155, 151, 188, 253, 172, 143, 143, 146, 141, 169, 
            161, 166, 128, 163, 225, 184, 135, 145, 183, 186, 133, 139, 154, 158, 191, 143, 163, 191, 88, 73, 
            121, 67, 25, 120, 120, 105, 113, 100, 106, 116, 73, 125, 77, 116, 113, 99, 122, 127, 88, 93, 14, 105, 
            106, 96, 117, 9, 102, 78, 12, 5, 123, 50, 66, 77, 102, 77, 57, 64, 83, 103, 122, 84, 71, 127, 76, 51, 
            120, 122, 76, 64, 91, 105, 86, 79, 94, 118, 116, 33, 93, 101, 98, 39, 46, 35, 92, 91, 23, 93, 47, 9, 
            17, 45, 13, 15, 5, 9, 93, 32, 60, 31, 27, 56, 29, 5, 14, 20, 49, 75, 65, 26, 89, 37, 6, 22, 115, 125, 
            0, 126, 47, 33, 24, 125, 115, 10, 10, 0, 115, 47, 115, 31, 30, 17, 109, 63, 104, 49, 111, 109, 56, 29, 
            58, 6, 2, 61, 109, 51, 210, 232, 241, 203, 204, 151, 153, 212, 218, 226, 241, 229, 229, 232, 245, 
            152, 135, 135, 151, 244, 209, 219, 201, 209, 199, 192, 142, 141, 243, 207, 196, 218, 228, 238, 230, 
            253, 176, 206, 221, 204, 192, 191, 175, 196, 254, 247, 235, 235, 255, 245, 236, 167, 162, 176, 206, 
            206, 211, 216, 245, 232, 192, 246, 248, 224, 143, 213, 187, 128, 137, 129, 141, 153, 151, 145, 133, 
            143, 137, 147, 196, 150, 147, 156, 150, 156, 154, 155, 153, 142, 151, 129, 153, 144, 154, 158, 142, 
            148, 190, 162, 167, 167, 160, 160, 184, 237, 180, 162, 172, 168, 162, 166, 176, 160, 190, 183, 189, 
            184, 173, 186, 143, 169, 189, 161, 181, 163, 179, 164, 177, 167, 92, 78, 76, 121, 92, 64, 90, 68, 70, 
            70, 82, 83, 67, 86, 81, 64, 73, 79, 113, 87, 93, 80, 78, 79, 87, 80, 68, 17, 68, 82, 71, 80, 120, 125, 
            105, 125, 103, 96, 98, 45, 113, 102, 116, 117, 111, 105, 99, 75, 117, 59, 107, 108, 119, 107, 125, 
            127, 126, 118, 48, 125, 127, 116, 113, 123, 25, 14, 72, 15, 1, 26, 2, 9, 76, 15, 5, 0, 21, 2, 40, 12, 
            25, 30, 22, 10, 27, 95, 7, 77, 15, 83, 30, 30, 2, 87, 18, 26, 63, 37, 44, 103, 34, 38, 47, 40, 44, 48, 
            37, 13, 35, 38, 55, 32, 122, 57, 61, 53, 49, 49, 59, 46, 114, 39, 63, 113, 55, 57, 59, 33, 194, 206, 
            218, 137, 194, 198, 207, 200, 204, 208, 197, 143, 134, 226, 220, 213, 223, 216, 204, 220, 218, 130, 
            144, 157, 211, 208, 196, 196, 215, 219, 137, 199, 255, 231, 237, 219, 235, 252, 233, 255, 244, 226, 
            244, 232, 233, 233, 164, 245, 232, 244, 252, 236, 253, 235, 188, 249, 253, 246, 227, 177, 248, 248, 
            224, 181, 135, 138, 156, 138, 134, 207, 158, 136, 147, 150, 133, 146, 146, 130, 128, 197, 150, 146, 
            155, 156, 144, 140, 153, 221, 134, 138, 128, 148, 186, 158, 151, 144, 164, 184, 173, 233, 186, 182, 
            188, 168, 226, 170, 179, 225, 179, 169, 160, 160, 188, 178, 182, 188, 186, 171, 174, 180, 179, 191
        };
        /// <summary>
        /// The size must match the accessors, indexes 0 to 40; a null entry means that slice has
        /// not been decoded yet. A new accessor with index 41 would need this array enlarged, or
        /// the store in DecodeString would throw IndexOutOfRangeException.
        /// </summary>
        internal static string[] StringCache = new string[41];
        /// <summary>
        /// The offset and length are byte positions in StringData. If a range ran past the array
        /// end, Encoding.GetString would throw ArgumentOutOfRangeException, and bytes that are not
        /// valid UTF-8 come back as replacement characters instead of failing.
        /// </summary>
        private static string DecodeString(int index, int offset, int length)
        {
            string value = Encoding.UTF8.GetString(StringData, offset, length);
            // Storing the value before returning it lets later calls take the cached branch,
            // because the decoded string is never null.
            StringCache[index] = value;
            return value;
        }
        public static string GetString0()
        {
            // On the first call the cache entry is null, so bytes 0 to 35 are decoded; every later
            // call returns the stored string.
            return StringCache[0] ?? DecodeString(0, 0, 36);
        }
        public static string GetString1()
        {
            return StringCache[1] ?? DecodeString(1, 36, 21);
        }
        public static string GetString2()
        {
            return StringCache[2] ?? DecodeString(2, 57, 22);
        }
        public static string GetString3()
        {
            return StringCache[3] ?? DecodeString(3, 79, 13);
        }
        public static string GetString4()
        {
            return StringCache[4] ?? DecodeString(4, 92, 11);
        }
        public static string GetString5()
        {
            return StringCache[5] ?? DecodeString(5, 103, 7);
        }
        public static string GetString6()
        {
            return StringCache[6] ?? DecodeString(6, 110, 8);
        }
        public static string GetString7()
        {
            // A one-byte slice at offset 118. If that byte is above 127, it decodes to a
            // replacement character rather than throwing.
            return StringCache[7] ?? DecodeString(7, 118, 1);
        }
        public static string GetString8()
        {
            return StringCache[8] ?? DecodeString(8, 119, 1);
        }
        public static string GetString9()
        {
            return StringCache[9] ?? DecodeString(9, 120, 2);
        }
        public static string GetString10()
        {
            return StringCache[10] ?? DecodeString(10, 122, 2);
        }
        public static string GetString11()
        {
            return StringCache[11] ?? DecodeString(11, 124, 8);
        }
        public static string GetString12()
        {
            return StringCache[12] ?? DecodeString(12, 132, 1);
        }
        public static string GetString13()
        {
            return StringCache[13] ?? DecodeString(13, 133, 20);
        }
        public static string GetString14()
        {
            // This slice is 151 bytes long, running from offset 153 to 303, and GetString15 starts
            // right after it at 304.
            return StringCache[14] ?? DecodeString(14, 153, 151);
        }
        public static string GetString15()
        {
            return StringCache[15] ?? DecodeString(15, 304, 7);
        }
        public static string GetString16()
        {
            return StringCache[16] ?? DecodeString(16, 311, 12);
        }
        public static string GetString17()
        {
            return StringCache[17] ?? DecodeString(17, 323, 11);
        }
        public static string GetString18()
        {
            return StringCache[18] ?? DecodeString(18, 334, 22);
        }
        public static string GetString19()
        {
            return StringCache[19] ?? DecodeString(19, 356, 20);
        }
        public static string GetString20()
        {
            return StringCache[20] ?? DecodeString(20, 376, 43);
        }
        public static string GetString21()
        {
            // This is the largest slice, 415 bytes running from 419 to 833. Changing its length
            // moves the offsets of all 19 accessors after it.
            return StringCache[21] ?? DecodeString(21, 419, 415);
        }
        public static string GetString22()
        {
            return StringCache[22] ?? DecodeString(22, 834, 9);
        }
        public static string GetString23()
        {
            return StringCache[23] ?? DecodeString(23, 843, 10);
        }
        public static string GetString24()
        {
            return StringCache[24] ?? DecodeString(24, 853, 15);
        }
        public static string GetString25()
        {
            return StringCache[25] ?? DecodeString(25, 868, 13);
        }
        public static string GetString26()
        {
            return StringCache[26] ?? DecodeString(26, 881, 10);
        }
        public static string GetString27()
        {
            return StringCache[27] ?? DecodeString(27, 891, 16);
        }
        public static string GetString28()
        {
            return StringCache[28] ?? DecodeString(28, 907, 7);
        }
        public static string GetString29()
        {
            return StringCache[29] ?? DecodeString(29, 914, 29);
        }
        public static string GetString30()
        {
            return StringCache[30] ?? DecodeString(30, 943, 26);
        }
        public static string GetString31()
        {
            return StringCache[31] ?? DecodeString(31, 969, 5);
        }
        public static string GetString32()
        {
            return StringCache[32] ?? DecodeString(32, 974, 22);
        }
        public static string GetString33()
        {
            return StringCache[33] ?? DecodeString(33, 996, 7);
        }
        public static string GetString34()
        {
            return StringCache[34] ?? DecodeString(34, 1003, 43);
        }
        public static string GetString35()
        {
            return StringCache[35] ?? DecodeString(35, 1046, 9);
        }
        public static string GetString36()
        {
            // A length of 0 decodes to an empty, non-null string, so the cache check still
            // succeeds after the first call, and this range shares offset 1055 with GetString37
            // without overlapping it.
            return StringCache[36] ?? DecodeString(36, 1055, 0);
        }
        public static string GetString37()
        {
            // Starts at the same offset as GetString36 because the range before it has no bytes.
            return StringCache[37] ?? DecodeString(37, 1055, 4);
        }
        public static string GetString38()
        {
            return StringCache[38] ?? DecodeString(38, 1059, 57);
        }
        public static string GetString39()
        {
            return StringCache[39] ?? DecodeString(39, 1116, 25);
        }
        public static string GetString40()
        {
            // The final slice, 1141 plus 5, ends exactly at 1146, so the array has no unused bytes
            // after it.
            return StringCache[40] ?? DecodeString(40, 1141, 5);
        }
        /// <summary>
        /// The runtime runs this once, after the field initializers and before the first access to
        /// any static member. Because XOR undoes itself, a second pass would scramble the bytes
        /// again, so this loop must not be repeated anywhere else.
        /// </summary>
        static TextResources()
        {
            // Each byte is XORed with its own index and with 170. The cast to byte keeps only the
            // low 8 bits, so the key repeats every 256 positions. At index 0 the key is 170. At
            // index 300 only 300 & 255 = 44 takes effect, so the key is 44 ^ 170 = 134.
            for (int index = 0; index < StringData.Length; index++)
                StringData[index] = (byte)(StringData[index] ^ index ^ 170);
        }
    }
}
