/*
 * Converts a 4x4 transform of 16 doubles to a 128-byte blob (16 × 8 bytes) and back, with
 * BinaryWriter and BinaryReader in the same byte order.
 */
using System.IO;



namespace Welletec.Pilot.BimUtils.CollisionDetector
{
    public static class CollisionMeshSerializer
    {
        private const int basicTransformSize = 128;

        public static byte[] SerializerTransform(double[] transform)
        {
            if (transform == null)
            {
                return null;
            }

            // The buffer is fixed at 128 bytes. A shorter array leaves trailing zero bytes, and
            // more than 16 values make the write throw, because a MemoryStream over a given array
            // cannot grow.
            var buffer = new byte[basicTransformSize];
            using (var bytesWriter = new BinaryWriter(new MemoryStream(buffer)))
            {
                foreach (var value in transform)
                {
                    bytesWriter.Write(value);
                }
                // The buffer can be returned inside the using block, since disposing the writer
                // does not change the array.
                return buffer;
            }            
        }

        public static double[] DeserializeTransform(byte[] transform)
        {
            if (transform == null || transform.Length != basicTransformSize)
            {
                // Null or wrong-length data gives the identity matrix instead of an exception.
                return ModelPartPlacement.CreateIdentityMatrix();
            }
            
            var buffer = new double[16];
            using (var bytesReader = new BinaryReader(new MemoryStream(transform)))
            {
                for (var i = 0; i < 16; i++)
                {
                    buffer[i] = bytesReader.ReadDouble();
                }
                return buffer;
            }
        }

    }
}
