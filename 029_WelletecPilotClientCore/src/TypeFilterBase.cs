/*
 * Base for filters that test object type ids against a fixed set of type names supplied by each
 * subclass. On first use, Matches resolves the names to ids through the projections repository and
 * caches the id set. The cache is dropped when metadata changes arrive through Notify or when the
 * context or repository signals initialization, and it is rebuilt on the next call. While no
 * repository exists or the repository is not initialized, Matches returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore
{
    public abstract class TypeFilterBase : ITypeFilter, IListener<INMetadata>
    {
        private readonly Func<IProjectionsRepository> _getRepository;
        /// <summary>
        /// Holds the repositories already subscribed to, so a repository seen again is not
        /// subscribed a second time.
        /// </summary>
        private readonly HashSet<IProjectionsRepository> _subscribed = new HashSet<IProjectionsRepository>();
        /// <summary>
        /// Cached type ids; null means the set has not been built yet or has been invalidated.
        /// </summary>
        private HashSet<int> _types;

        protected TypeFilterBase(IContext context)
        {
            _getRepository = context.GetRepository;
            context.Initialized += (o, e) => ClearTypes();
        }

        protected TypeFilterBase(IProjectionsRepository repository)
        {
            _getRepository = () => repository;
        }

        protected abstract IEnumerable<string> TypeNames { get; }

        public bool Matches(int typeId)
        {
            if (!InitTypes())
                return false;
            return _types.Contains(typeId);
        }

        public IEnumerable<int> GetAllVisibleTypes()
        {
            var repository = _getRepository();
            if (repository == null)
                return Enumerable.Empty<int>();
            // This result is not cached: names are resolved on each call, names the repository
            // does not know are skipped, and the query runs lazily when it is enumerated.
            return TypeNames.Select(x => repository.GetType(x)).Where(t => t != null).Select(t => t.Id);
        }

        private bool InitTypes()
        {
            if (_types != null)
                return true;

            var repository = _getRepository();
            if (repository == null)
                return false;
            if (_subscribed.Add(repository))
                repository.Subscribe((IListener<INMetadata>)this);

            if (!repository.IsInitialized)
            {
                repository.Initialized += (o, e) => ClearTypes();
                return false;
            }

            _types = new HashSet<int>();
            foreach (var name in TypeNames)
            {
                var type = repository.GetType(name);
                if (type != null)
                    _types.Add(type.Id);
            }
            return true;
        }

        public void Notify(IEnumerable<INMetadata> e)
        {
            ClearTypes();
        }

        private void ClearTypes()
        {
            _types = null;
        }
    }

    public static class TypeFilterExtensions
    {
        public static IEnumerable<Guid> Filter(this IEnumerable<DChild> children, ITypeFilter filter)
        {
            return children.Where(x => filter.Matches(x.TypeId)).Select(x => x.ObjectId);
        }
    }
}
