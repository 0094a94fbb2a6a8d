/*
 * Base hook arguments keep the IServerStorage passed as writer; ObjectUpdatedHookEventArgs adds
 * the change.
 */
namespace Welletec.Pilot.Server.Core
{
    public class ServerStorageHookEventArgs
    {
        public ServerStorageHookEventArgs(IServerStorage writer)
        {
            Writer = writer;
        }

        public IServerStorage Writer { get; }
    }
}
