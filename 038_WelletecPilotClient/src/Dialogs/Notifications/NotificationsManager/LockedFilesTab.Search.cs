using System;
using System.Collections.Generic;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Client.Dialogs.Notifications.NotificationsManager
{
    /// <summary>
    /// The search behind the locked files tab: the objects the current person holds locked, kept
    /// by the repository as a refreshable search whose results come to UpdateSearchResult.
    /// </summary>
    public partial class LockedFilesTab : ISearchListener, IHandle<LockStateChangedEventArgs>
    {
        /// <summary>
        /// Replaces the running search with a new one under a new id, so results of the old one are
        /// dropped; before the repository is initialized the search waits for it.
        /// </summary>
        private void StartSearch()
        {
            var repository = _context.GetRepository();
            if (!repository.IsInitialized)
            {
                repository.Initialized -= OnRepositoryInitialized;
                repository.Initialized += OnRepositoryInitialized;
                return;
            }

            if (_searchDefinitionId != Guid.Empty)
                repository.RemoveSearch(_searchDefinitionId);

            var query = QueryBuilderFactory.CreateEmptyQueryBuilder()
                .Must(ObjectFields.ObjectState.BeAnyOf(ObjectState.LockRequested, ObjectState.LockAccepted))
                .Must(ObjectFields.StateChangedPersonId.Be(repository.CurrentPerson().Id))
                .Build();
            var searchDefinition = new DSearchDefinition(Guid.NewGuid(),
                new DSearchRequest { SearchString = query.query, SearchKind = SearchKind.CustomRefreshable, TypeFilter = query.typeFilter });
            _searchDefinitionId = searchDefinition.Id;
            repository.AddSearch(searchDefinition, this);
        }
    }
}
