/*
 * Declares one method that returns a native window handle as an IntPtr.
 */
using System;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public interface IHandlerReciever
    {
        IntPtr GetWindowHandle();
    }
}
