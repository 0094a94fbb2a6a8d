/*
 * Runs the shell-server exchange over a pipe stream, with a separate entry point for Linux.
 */
using System.IO.Pipes;

// ReSharper disable once CheckNamespace
namespace Welletec.Pilot.VirtualFileSystem.ShellServer
{
    public interface IShellServerCommunicateStrategy
    {
        void Communicate(PipeStream stream);
        void CommunicateLinux(PipeStream stream);
    }
}
