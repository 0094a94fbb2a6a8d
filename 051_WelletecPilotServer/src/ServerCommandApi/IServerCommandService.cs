/*
 * Command hub that registers handlers per command name, invokes and cancels commands by request
 * id, raises HandlerUnavailable with a string, and itself acts as a result callback.
 */
using System;

namespace Welletec.Pilot.Server.ServerCommandApi
{
    public interface IServerCommandService : IDisposable, IServerCommandResultCallback
    {
        event Action<string> HandlerUnavailable;

        IDisposable RegisterCommandHandler(string commandName, IServerCommandHandler handler);

        void InvokeCommand(string commandName, Guid requestId, byte[] data, IServerCommandResultCallback resultCallback);

        void CancelCommand(Guid requestId);
    }
}
