/*
 * Exposes an IProjectionsRepository through the backend interfaces used by the data-modifier
 * layer, by means of a private adapter that forwards calls to the repository. Adapters are cached
 * per repository in a ConditionalWeakTable under a lock. As a result, AsBackend and
 * AsDatabaseBackend return the same adapter for a given repository while it is alive, and the
 * entry goes away once the repository is collected. Async members complete synchronously through
 * Task.FromResult. AsDispatching and AsSyncObjectLoader build new wrappers on every call.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using System.Collections.Generic;

namespace Welletec.Pilot.ProjectionsRepository
{
    public static class ProjectionsRepositoryBackendExtensions
    {
        /// <summary>
        /// Holds no state besides the repository, so one instance can be shared by every caller of
        /// the same repository.
        /// </summary>
        private class ProjectionsRepositoryBackendAdapter : IBackend, IMessagesBackend, IModifierBackend, IDatabaseBackend
        {
            private readonly IProjectionsRepository _repository;

            public ProjectionsRepositoryBackendAdapter(IProjectionsRepository repository)
            {
                _repository = repository;
            }


            public Guid GetDatabaseId()
            {
                return _repository.GetDatabaseId();
            }

            public IReadOnlyDictionary<int, INType> GetTypes()
            {
                return _repository.GetTypes();
            }

            /// <summary>
            /// Maps onto the repository's by-id user-state dictionary.
            /// </summary>
            public IReadOnlyDictionary<Guid, INUserState> GetUserStates()
            {
                return _repository.GetUserStatesById();
            }

            public Task<IReadOnlyCollection<int>> GetSubscribersAsync(INObject obj)
            {
                // The subscribers are computed on the calling thread before the task is built, so
                // an exception from GetSubscribers is thrown directly instead of being stored in
                // the returned task.
                return Task.FromResult(GetSubscribers(obj));
            }

            public INPerson CurrentPerson()
            {
                return _repository.CurrentPerson();
            }

            public IReadOnlyDictionary<int, INPerson> GetPeople()
            {
                return _repository.GetPeople();
            }

            public IReadOnlyDictionary<int, INOrganisationUnit> GetOrganisationUnits()
            {
                return _repository.GetOrganisationUnits();
            }

            public INMetadata GetMetadata()
            {
                return _repository.GetMetadata();
            }

            public INObject GetObject(Guid id)
            {
                // Reads Source from the repository's result with no null check, unlike the loader
                // made by AsSyncObjectLoader, which uses ?. .
                return _repository.GetObject(id).Source;
            }

            public Task<INObject> GetObjectAsync(Guid id)
            {
                return Task.FromResult(GetObject(id));
            }

            public IObjectSecurity GetObjectSecurity()
            {
                return _repository.GetObjectSecurity();
            }

            public Guid Apply(IEnumerable<INChange> changes, ChangesetDataSource source = ChangesetDataSource.Native, MergeChangePolicy mergePolicy = MergeChangePolicy.Deny, Guid? extensionId = null)
            {
                // Forwards null as the repository's second argument, and passes the caller's
                // source, merge policy and extension id unchanged.
                return _repository.Apply(changes, null, source, mergePolicy, extensionId);
            }

            public void Apply(DPersonUpdateInfo updateInfo)
            {
                _repository.Apply(updateInfo);
            }

            public void Apply(DOrganisationUnitUpdateInfo updateInfo)
            {
                _repository.Apply(updateInfo);
            }

            public INSettings GetPersonalSettings()
            {
                return _repository.GetPersonalSettings().Source;
            }

            public INSettings GetCommonSettings()
            {
                return _repository.GetCommonSettings().Source;
            }

            public void ChangeSettings(INSettingsChange change)
            {
                _repository.ChangeSettings(change);
            }

            public void SendMessage(INMessage message)
            {
                _repository.SendMessage(message);
            }

            public void LoadChatMembers(Guid chatId, IResultListener<INChatMember> chatMembersListener)
            {
                _repository.LoadChatMembers(chatId, chatMembersListener);
            }

            public void TypingMessage(Guid chatId)
            {
                _repository.TypingMessage(chatId);
            }

            public void CheckIsOnline(int personId)
            {
                _repository.CheckIsOnline(personId);
            }

            public Task<IEnumerable<INHistoryItem>> GetHistoryItemsAsync(IEnumerable<Guid> ids)
            {
                return _repository.GetHistoryItemsAsync(ids);
            }

            public IFileStorageHandler GetFileStorageHandler()
            {
                // Always returns null, so no file storage handler is available through this
                // adapter.
                return null;
            }

            public IReadOnlyCollection<int> GetSubscribers(INObject obj)
            {
                return _repository.GetSubscribers(obj);
            }

            public IEnumerable<INObject> GetObjects(Guid[] ids)
            {
                // GetObjects on the repository runs at once. Reading Source from each item is
                // deferred until the result is enumerated.
                return _repository.GetObjects(ids).Select(x => x.Source);
            }
        }

        /// <summary>
        /// Keys are held weakly, so a cached adapter keeps its repository reachable only while
        /// something else also holds that repository.
        /// </summary>
        private static readonly ConditionalWeakTable<IProjectionsRepository, ProjectionsRepositoryBackendAdapter> Backends = new ConditionalWeakTable<IProjectionsRepository,ProjectionsRepositoryBackendAdapter>();

        /// <summary>
        /// The repository seen through the dispatcher: a call from the dispatcher's thread runs at
        /// once, any other is invoked on that thread.
        /// </summary>
        public static IProjectionsRepository AsDispatching(this IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
        {
            // Builds a dispatcher over a single container that pairs the repository with the given
            // dispatcher.
            return new ProjectionsRepositoryDispatcher(new[] { new Data.RepositoryContainer(repository, dispatcher) });
        }

        public static IBackend AsBackend(this IProjectionsRepository repository)
        {
            return GetBackend(repository);
        }

        public static IDatabaseBackend AsDatabaseBackend(this IProjectionsRepository repository)
        {
            return GetBackend(repository);
        }

        public static IObjectLoader AsSyncObjectLoader(this IProjectionsRepository repository)
        {
            // A new loader is built on each call and is not cached. A missing object yields null
            // through ?., and the task is already completed when it is returned.
            return new ObjectLoader(id => Task.FromResult(repository.GetObject(id)?.Source));
        }

        private static ProjectionsRepositoryBackendAdapter GetBackend(IProjectionsRepository repository)
        {
            // The lock makes the check-then-add atomic. Without it, two threads could both miss
            // the lookup, and the second Add would throw because the key already exists.
            lock (Backends)
            {
                if (!Backends.TryGetValue(repository, out var backend))
                {
                    backend = new ProjectionsRepositoryBackendAdapter(repository);
                    Backends.Add(repository, backend);
                }
                return backend;
            }
        }
    }
}
