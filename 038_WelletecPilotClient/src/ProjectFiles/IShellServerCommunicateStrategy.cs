/*
 * Handles one named-pipe server connection against the storage, exposing the server name and
 * whether the pipe is bidirectional.
 */
using System.IO.Pipes;

namespace Welletec.Pilot.Client.ProjectFiles
{
    public interface IShellServerCommunicateStrategy
    {
        string ServerName { get; }
        bool IsInOut { get; }
        void Communicate(IPilotStorage pilotStorage, NamedPipeServerStream pipeServer);
    }
}
