using System;

namespace Welletec.Pilot.Core.IPC
{
    /// <summary>
    /// No process serves this id.
    /// </summary>
    public class IpcServerNotFoundException : Exception
    {
        public IpcServerNotFoundException(string id, Exception innerException = null)
            : base("No IPC server with id " + id + " is running", innerException)
        {
        }
    }
}
