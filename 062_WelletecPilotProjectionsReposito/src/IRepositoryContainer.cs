/*
 * Read-only pairing of a projections repository with its context-thread dispatcher.
 */
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    public interface IRepositoryContainer
    {
        IProjectionsRepository Repository { get; }
        IContextThreadDispatcher Dispatcher { get; }
    }
}
