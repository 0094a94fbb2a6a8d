/*
 * Wraps a projections repository as a backend, or as a dispatching repository, caching wrappers so
 * repeated calls return the same instance. Both caches are ConditionalWeakTables keyed on the
 * repository, so entries can be collected with it. Each cache is locked on the table itself to
 * make lookup-then-add one step. The backend adapter forwards each call to the repository, taking
 * Source where the repository returns a wrapped object or settings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.ClientCore
{
    public static class ProjectionsRepositoryBackendExtensions
    {
        /// <summary>
        /// A ConditionalWeakTable lets the entry be collected along with its repository, even
        /// though the adapter holds a reference back to that repository.
        /// </summary>
        private static readonly ConditionalWeakTable<IProjectionsRepository, IBackend> Backends = new ConditionalWeakTable<IProjectionsRepository, IBackend>();

        /// <summary>
        /// Without the lock, two threads could both miss the lookup, and the second Add would throw
        /// because ConditionalWeakTable.Add rejects an existing key.
        /// </summary>
        public static IBackend AsBackend(this IProjectionsRepository repository)
        {
            lock (Backends)
            {
                if (!Backends.TryGetValue(repository, out var value))
                {
                    value = new ProjectionsRepositoryBackendAdapter(repository);
                    Backends.Add(repository, value);
                }

                return value;
            }
        }

        /// <summary>
        /// One instance implements three backend interfaces, so callers can cast the result of
        /// AsBackend to IMessagesBackend or IModifierBackend.
        /// </summary>
        private class ProjectionsRepositoryBackendAdapter : IBackend, IMessagesBackend, IModifierBackend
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

            /// <summary>
            /// Hands back the raw Source object rather than the repository's wrapper.
            /// </summary>
            public INObject GetObject(Guid id)
            {
                return _repository.GetObject(id).Source;
            }

            public IObjectSecurity GetObjectSecurity()
            {
                return _repository.GetObjectSecurity();
            }

            /// <summary>
            /// Forwards unchanged apart from passing null as the repository's third argument.
            /// Defaults here are the User source and the Default merge policy.
            /// </summary>
            public Guid Apply(
                IEnumerable<INChange> changes,
                IEnumerable<Guid> newFileBodies,
                ChangesetDataSource source = ChangesetDataSource.User,
                MergeChangePolicy mergePolicy = MergeChangePolicy.Default,
                Guid? extensionId = null)
            {
                return _repository.Apply(changes, newFileBodies, null, source, mergePolicy, extensionId);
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

            public Task<IEnumerable<INHistoryItem>> GetHistoryItemsAsync(IEnumerable<Guid> ids)
            {
                return _repository.GetHistoryItemsAsync(ids);
            }
        }

        /// <summary>
        /// Two-level cache: a weak table per repository, then a dictionary per dispatcher. Each
        /// repository/dispatcher pair therefore gets one ProjectionsRepositoryDispatcher, and the
        /// dispatchers stay referenced for as long as the repository entry lives.
        /// </summary>
        private static readonly ConditionalWeakTable<IProjectionsRepository, Dictionary<IContextThreadDispatcher, IProjectionsRepository>> Dispatching =
            new ConditionalWeakTable<IProjectionsRepository, Dictionary<IContextThreadDispatcher, IProjectionsRepository>>();

        /// <summary>
        /// For example, calls with repository R and dispatchers D1, D1, D2 create two wrappers, and
        /// the second call gets the first call's instance. Dispatchers are compared through their
        /// own Equals and GetHashCode, since the dictionary uses the default comparer.
        /// </summary>
        public static IProjectionsRepository AsDispatching(this IProjectionsRepository repository, IContextThreadDispatcher dispatcher)
        {
            lock (Dispatching)
            {
                if (!Dispatching.TryGetValue(repository, out var value))
                {
                    value = new Dictionary<IContextThreadDispatcher, IProjectionsRepository>();
                    Dispatching.Add(repository, value);
                }

                if (!value.TryGetValue(dispatcher, out var projectionsRepository))
                {
                    projectionsRepository = new ProjectionsRepositoryDispatcher(repository, dispatcher);
                    value[dispatcher] = projectionsRepository;
                }

                return projectionsRepository;
            }
        }
    }
}
