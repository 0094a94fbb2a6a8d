/*
 * Reacts to object updates for inheritable access: the constructor subscribes to the pool's
 * ObjectUpdated hook, and each update that CalcInheritableAccessUpdated reports as changing access
 * is handed to subclasses.
 */
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    internal abstract class InheritableAccessStorageBase : ContextAwareInheritableAccessStorage
    {
        protected InheritableAccessStorageBase(IServerStoragePool serverStoragePool, IInheritableAccessDataStorage dataStorage) : base(dataStorage)
        {
            serverStoragePool.Hooks.ObjectUpdated += OnObjectUpdatedHook;
        }

        protected void OnObjectUpdatedHook(object sender, ObjectUpdatedHookEventArgs e)
        {
            if (CalcInheritableAccessUpdated(e.Object, out var records))
                OnInheritableAccessChanged(e, records);
        }
        /// <summary>
        /// Called only when CalcInheritableAccessUpdated returns true, with the records it
        /// produced.
        /// </summary>
        protected abstract void OnInheritableAccessChanged(ObjectUpdatedHookEventArgs e, List<AccessRecord> records);
    }
}
