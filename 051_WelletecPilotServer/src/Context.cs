/*
 * Reacts to object updates from the server storage pool. The constructor subscribes a handler to
 * the pool's ObjectUpdated hook. For each change, the handler recomputes inheritable access from
 * the old and new access records and runs the secret-info and parent-id handlers on the new
 * object. When access changed, it writes the recomputed records through the event's writer.
 * MessageProcessResult is a plain holder pairing the persons to notify with the response messages.
 */
using System.Collections.Generic;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    class ServerAccessProviderWithNotifier : ContextAwareInheritableAccessStorage
    {
        public ServerAccessProviderWithNotifier(IServerStoragePool serverStoragePool, IInheritableAccessDataStorage dataStorage)
            : base(dataStorage)
        {
            serverStoragePool.Hooks.ObjectUpdated += OnObjectUpdatedHook;
        }

        readonly TopSecretPropertyChangeHandler _topSecrets = new TopSecretPropertyChangeHandler();
        readonly ParentPropertyChangeHandler _parentsUpdater = new ParentPropertyChangeHandler();

        protected void OnObjectUpdatedHook(object sender, ObjectUpdatedHookEventArgs e)
        {
            List<AccessRecord> updatedRecords;
            // Old may be null, in which case the previous access is passed as null.
            bool isInheritableAccessUpdated = CalcInheritableAccessUpdated(e.Change.New.Id, e.Change.Old?.Access, e.Change.New.Access, out updatedRecords);

            _topSecrets.IsCalcSecretInfoUpdated(e.Change.New);

            bool isParentUpdated;
            _parentsUpdater.IsCalcParentIdUpdated(e.Change.New, out isParentUpdated);

            if (isInheritableAccessUpdated)
            {
                // Blocks the hook's thread until the write finishes, so the update is complete
                // before the handler returns.
                e.Writer.UpdateInheritableAccessAsync(e.Change.New.Id, updatedRecords).GetAwaiter().GetResult();
            }
        }
    }

    public class MessageProcessResult
    {
        public MessageProcessResult(Dictionary<int,bool> personsToNotify, List<DMessage> responseMessages)
        {
            PersonsToNotify = personsToNotify;
            ResponseMessages = responseMessages;
        }
        public Dictionary<int, bool> PersonsToNotify { get; private set; }
        public List<DMessage> ResponseMessages { get; private set; }
    }
}
