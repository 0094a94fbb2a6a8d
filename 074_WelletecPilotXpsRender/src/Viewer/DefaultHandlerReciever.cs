/*
 * Always reports IntPtr.Zero as the window handle.
 */
using System;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public class DefaultHandlerReciever : IHandlerReciever
    {
        public IntPtr GetWindowHandle()
        {
            return IntPtr.Zero;
        }
    }
}
