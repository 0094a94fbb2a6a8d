/*
 * Bundles a projections repository with a context-thread dispatcher so both can be passed around
 * as one object; each is set once by the constructor and exposed read-only.
 */
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository.Data
{
    public class RepositoryContainer : IRepositoryContainer
    {
        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;

        public RepositoryContainer(IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
        {
            _repository = repository;
            _dispatcher = dispatcher;
        }

        public IProjectionsRepository Repository { get { return _repository; } }

        public IContextThreadDispatcher Dispatcher { get { return _dispatcher; } }
    }
}
