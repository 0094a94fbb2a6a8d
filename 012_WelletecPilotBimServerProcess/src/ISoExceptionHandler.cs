using System;

namespace Welletec.Pilot.BimServer.Process
{
    /// <summary>
    /// Runs an action that may overflow the stack in native code (the solid checks) so that the
    /// overflow is handled where the platform allows it, instead of ending the process.
    /// </summary>
    public interface ISoExceptionHandler
    {
        void HandleSo(Action action);
    }
}
