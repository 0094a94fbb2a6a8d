/*
 * Pairs an updated object with the inherited storage writer; both are set once in the constructor
 * and are read-only afterward.
 */
namespace Welletec.Pilot.Server
{
    public class ObjectUpdatedHookEventArgs : ServerStorageHookEventArgs
    {
        public ObjectUpdatedHookEventArgs(IServerStorage writer, Welletec.Pilot.DataClasses.INObject o) : base(writer)
        {
            Object = o;
        }

        public Welletec.Pilot.DataClasses.INObject Object { get; }
    }
}
