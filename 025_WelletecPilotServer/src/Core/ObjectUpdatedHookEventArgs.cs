/*
 * Arguments for the ObjectUpdated hook: the base class keeps the IServerStorage writer, and this
 * class adds the INChange as given.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Core
{
    public class ObjectUpdatedHookEventArgs : ServerStorageHookEventArgs
    {
        public ObjectUpdatedHookEventArgs(IServerStorage writer, INChange change) : base(writer)
        {
            Change = change;
        }

        public INChange Change { get; }
    }
}
