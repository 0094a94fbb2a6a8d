/*
 * Recomputes inherited access whenever the storage pool reports an object update, and writes the
 * result back through the writer carried by that update.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    internal class ServerAccessProvider : ContextAwareInheritableAccessStorage
    {
        public ServerAccessProvider(IServerStoragePool serverStoragePool, IInheritableAccessDataStorage dataStorage)
            : base(dataStorage)
        {
            serverStoragePool.Hooks.ObjectUpdated += OnObjectUpdatedHook;
        }

        protected void OnObjectUpdatedHook(object sender, ObjectUpdatedHookEventArgs e)
        {
            // Old is null for a newly created object. When the calculation reports no change to
            // inheritable access, nothing is written.
            if (!CalcInheritableAccessUpdated(e.Change.New.Id, e.Change.Old?.Access, e.Change.New.Access, out var inherited))
            {
                return;
            }

            // The event handler returns void, so the write is waited on synchronously before the
            // hook returns.
            e.Writer.UpdateInheritableAccessAsync(e.Change.New.Id, inherited).GetAwaiter().GetResult();
        }
    }
}
