/*
 * Adds change notification to the inheritable-access update hook. For each updated object it
 * recomputes inheritable access, top-secret info and parent id. Changed access is written through
 * the hook's writer. If any of the three changed, the supplied reactor is called with the object
 * id.
 */
using System;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
namespace Welletec.Pilot.Server
{
    internal class ServerInheritableAccessStorageWithNotifier : ContextAwareInheritableAccessStorage
	{
        private readonly TopSecretPropertyChangeHandler topSecrets = new TopSecretPropertyChangeHandler();
        private readonly ParentPropertyChangeHandler parentsUpdater = new ParentPropertyChangeHandler();
        private readonly Action<Guid> _notificationReactor;
		public ServerInheritableAccessStorageWithNotifier(IServerStoragePool serverStoragePool, IInheritableAccessDataStorage dataStorage, Action<Guid> notificationReactor)
			: base(dataStorage)
		{
			serverStoragePool.Hooks.ObjectUpdated += OnObjectUpdatedHook;
            _notificationReactor = notificationReactor;
        }

		protected void OnObjectUpdatedHook(object sender, ObjectUpdatedHookEventArgs e)
		{
			// All three checks are evaluated before branching, so none is skipped the way a
			// short-circuited condition would skip it.
			var isAccessChanged = CalcInheritableAccessUpdated(e.Object, out var inheritableAccess);
			var isTopSecretChanged = topSecrets.IsCalcSecretInfoUpdated(e.Object);
			var isParentsChanged = parentsUpdater.IsCalcParentIdUpdated(e.Object, out var isRootParent);

            if (isAccessChanged)
			{
				e.Writer.UpdateInheritableAccess(e.Object.Id, inheritableAccess);
			}
			// A root-parent object never triggers the reactor, even when its access changed.
			if ((isAccessChanged || isTopSecretChanged || isParentsChanged) && !isRootParent)
            {
                _notificationReactor.Invoke(e.Object.Id);
            }
		}
	}
}
