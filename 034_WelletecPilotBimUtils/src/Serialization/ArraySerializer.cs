/*
 * Converts a double array to and from a byte buffer, leaving the byte layout to SerializerUtils,
 * and a null input in either direction gives null back.
 */
namespace Welletec.Pilot.BimUtils.Serialization
{
    public static class ArraySerializer
    {
        public static byte[] SerializeDoubleArray(this double[] array)
        {
            if (array == null)
                return null;
                
            var offset = 0;
            // The buffer is sized for a 4-byte prefix plus 8 bytes per value, so 3 doubles need 28
            // bytes.
            var bytes = new byte[4 + array.Length * 8];
            SerializerUtils.WriteDoubleArray(bytes, array, ref offset);
            return bytes;
        }

        public static double[] DeserializeDoubleArray(this byte[] bytes)
        {
            if (bytes == null)
                return null;

            var offset = 0;
            return SerializerUtils.ReadDoubleArray(bytes, ref offset);
        }
    }
}
