/*
 * Sequential layout mirrors a native struct, so field order and field types must stay unchanged
 * for interop.
 */
using System.Runtime.InteropServices;

namespace Welletec.Pilot.XpsRender.TileRender
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Cookie
    {
        public int abort;
        public int progress;
        public ulong progress_max;
        public int errors;
        public int incomplete;
    }
}
