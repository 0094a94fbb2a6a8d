/*
 * Declares a command delegate taking a name, a request id and raw data, and registration of
 * handlers of any type.
 */
using System.Threading.Tasks;

namespace Welletec.Pilot.BimServer.Process.Remote
{
    internal delegate Task CommandRequestedDelegate(string commandName, System.Guid requestId, byte[] data);

    internal interface IRemoteCommandsApi
    {
        void RegisterCommandHandler<T>(T handler);
    }
}
