/*
 * Exposes the storage's virtual-drive projections repository and dispatcher through
 * IRepositoryContainer, asking the storage again on every property read.
 */
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem;

namespace Welletec.Pilot.VirtualFileSystem
{
    public class StorageRepositoryContainer : IRepositoryContainer
    {
        private readonly IPilotStorage _storage;

        public StorageRepositoryContainer(IPilotStorage storage)
        {
            _storage = storage;
        }

        public IProjectionsRepository Repository => _storage.GetVDriveProjectionsRepository();
        /// <summary>
        /// When the storage has no dispatcher yet, a new UninitializedDispatcher is returned
        /// instead of null.
        /// </summary>
        public Welletec.Pilot.Common.IContextThreadDispatcher Dispatcher => _storage.GetDispatcher() ?? new Welletec.Pilot.Common.UninitializedDispatcher();
    }
}
