/*
 * Locates a chunk by 64-bit absolute offset and byte size; Pack=1 makes it exactly 12 bytes.
 */
using System.Runtime.InteropServices;

namespace Welletec.Pilot.BimUtils
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ChunkEntry
    {
        public long AbsoluteOffset;
        public int SizeBytes;
    }
}
