/*
 * Contract for a strategy that carries out an exchange over a given PipeStream, which may be a
 * named or an anonymous pipe.
 */
using System.IO.Pipes;

namespace Welletec.Pilot.Client.PilotStorage
{
    public interface IShellServerCommunicateStrategy
    {
        void Communicate(PipeStream stream);
    }
}
