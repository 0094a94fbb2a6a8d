/*
 * Repository variant that adds two Guid-list settings, a prioritized queue, and a storage thread
 * dispatcher.
 */
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface IVDriveProjectionsRepository : IProjectionsRepository
    {
        IGuidListSettings MountedItems { get; }
        IGuidListSettings Workfolders { get; }
        IPrioritizedQueue Queue { get; }
        IContextThreadDispatcher StorageDispatcher { get; }
    }
}
