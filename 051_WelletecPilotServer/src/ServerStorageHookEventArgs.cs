/*
 * Wraps a storage writer that only the constructor sets; subclasses add their own read-only data.
 */
namespace Welletec.Pilot.Server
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
