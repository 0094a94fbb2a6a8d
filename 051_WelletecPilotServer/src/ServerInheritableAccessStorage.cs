/*
 * Keeps stored inheritable access in step with object updates: each pool update hook recomputes
 * the object's access and writes it through the hook's writer.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
namespace Welletec.Pilot.Server
{
	internal class ServerInheritableAccessStorage : ContextAwareInheritableAccessStorage
	{
		public ServerInheritableAccessStorage(IServerStoragePool serverStoragePool, IInheritableAccessDataStorage dataStorage)
			: base(dataStorage)
		{
			serverStoragePool.Hooks.ObjectUpdated += OnObjectUpdatedHook;
		}

		protected void OnObjectUpdatedHook(object sender, ObjectUpdatedHookEventArgs e)
		{
			// When the base reports no change, nothing is written.
			if(CalcInheritableAccessUpdated(e.Object, out var inheritableAccess))
			{
				e.Writer.UpdateInheritableAccess(e.Object.Id, inheritableAccess);
			}
		}
	}
}
