using System;

namespace Welletec.Pilot.Core.IPC
{
    /// <summary>
    /// Another process already serves this id (a second copy of the program).
    /// </summary>
    public class IpcServerWithSameIdIsRunningException : Exception
    {
        public IpcServerWithSameIdIsRunningException(string id)
            : base("An IPC server with id " + id + " is already running")
        {
        }
    }
}
