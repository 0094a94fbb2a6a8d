/*
 * Shared engine for type filters: Matches lazily builds a set of type ids from GetTypes and
 * answers membership from it. The set is discarded on a metadata notification, or when the context
 * or repository raises Initialized, and rebuilt on the next Matches. While no repository is
 * available or it is not yet initialized, Matches returns false and nothing is cached.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    public abstract class TypeFilterBaseBase : IListener<INMetadata>, ITypeFilter, IDispatchingListener
    {
        private readonly IContextThreadDispatcher _dispatcher;
        protected readonly IContext _context;
        /// <summary>
        /// Null means not built yet, and Matches rebuilds it on demand.
        /// </summary>
        private HashSet<int> _types;

        private List<string> _typeNames = new List<string>();
        /// <summary>
        /// HashSet.Add returns false for a repository already seen, so Subscribe runs only once per
        /// repository instance, even across rebuilds.
        /// </summary>
        private readonly HashSet<IProjectionsRepository> _subscribed = new HashSet<IProjectionsRepository>();

        protected TypeFilterBaseBase(IContext context, IContextThreadDispatcher dispatcher)
        {
            _context = context;
            _getRepository = context.GetRepository;
            _dispatcher = dispatcher;
            //мы инициализируем типы, когда они нам нужны для составления списка
            //но фильтр инициализируем при каждом изменении метаданных, чтобы в случае появления новых типов
            //оно попало в наш фильтр
            context.Initialized += (o, e) => { ClearTypes(); };
        }

        protected TypeFilterBaseBase(IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
        {
            // With this constructor, _context stays null and there is no context Initialized
            // subscription.
            _getRepository = () => repository;
            _dispatcher = dispatcher;
        }

        public bool Matches(int typeId)
        {
            if (!InitTypes())
                return false;
            return _types.Contains(typeId);
        }

        private readonly System.Func<IProjectionsRepository> _getRepository;
        public IContextThreadDispatcher Dispatcher => _dispatcher;

        protected abstract IEnumerable<INType> GetTypes(IProjectionsRepository repository);

        private bool InitTypes()
        {
            if (_types != null) return true;
            var repository = _getRepository();
            if (repository == null)
                return false;

            if (_subscribed.Add(repository))
                repository.Subscribe(this);

            if (!repository.IsInitialized)
            {
                //если репозиторий еще не инициализирован, добавим подписку на окончание инициализации
                repository.Initialized += (o, e) => { ClearTypes(); };
                // Returns false without caching anything, so the next Matches tries again.
                return false;
            }

            _types = new HashSet<int>();
            _typeNames = new List<string>();

            foreach (var type in GetTypes(repository))
            {
                if (type == null)
                    continue;
                _types.Add(type.Id);
                _typeNames.Add(type.Name);
            }
            return true;
        }

        /// <summary>
        /// Holds the names of the types last resolved; it is empty until Matches first builds the
        /// set, and ClearTypes does not reset it.
        /// </summary>
        public virtual IEnumerable<string> TypeNames => _typeNames;

        public virtual void Notify(IEnumerable<INMetadata> e)
        {
            ClearTypes();
        }

        private void ClearTypes()
        {
            _types = null;
        }
    }
}
