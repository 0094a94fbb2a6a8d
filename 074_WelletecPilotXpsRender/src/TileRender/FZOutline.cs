/*
 * Native outline node mapped with sequential layout. The next and down fields point to further
 * native nodes, and title and uri hold native pointers, so field order must not change.
 */
using System;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.XpsRender.TileRender
{
    [StructLayout(LayoutKind.Sequential)]
    public struct FZOutline
    {
        public int refs;
        public IntPtr title;
        public IntPtr uri;
        public int chapter;
        public int page;
        public float x;
        public float y;
        public IntPtr next;
        public IntPtr down;
        public int is_open;
    }
}
