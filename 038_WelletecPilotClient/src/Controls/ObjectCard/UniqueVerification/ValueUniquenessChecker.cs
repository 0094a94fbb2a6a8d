/*
 * Checks one attribute value by starting a repository search and completing a task from whichever
 * callback decides first. Search results arrive through UpdateSearchResult, which collects local
 * hits. Once a final batch comes, or local hits arrive while offline, the found objects are loaded
 * and only those whose attribute equals the value are reported. If the connection goes to Error or
 * Offline first, the task completes with the local ids gathered so far; every path uses TrySet, so
 * only the first outcome counts.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using ConnectionState = Welletec.Pilot.Core.ConnectionState;

namespace Welletec.Pilot.Client.Controls.ObjectCard.UniqueVerification
{
    partial class ValueUniquenessChecker : ISearchListener
    {
        private readonly INAttribute _attribute;
        private readonly object _value;
        private readonly INType _type;
        private readonly IProjectionsRepository _repository;
        private readonly IConnectionListener _connectionListener;
        private readonly TaskCompletionSource<ValueCheckingResult> _tcs = new TaskCompletionSource<ValueCheckingResult>();
        private List<Guid> _local = new List<Guid>();

        public ValueUniquenessChecker(INAttribute attribute, object value, INType type, IProjectionsRepository repository, IConnectionListener connectionListener)
        {
            _attribute = attribute;
            _value = value;
            _type = type;
            _repository = repository;
            _connectionListener = connectionListener;
        }
        public Task<ValueCheckingResult> CheckUniqueAsync(CancellationToken cancellationToken)
        {
            // Cancelling after the task has finished has no effect, because TrySetCanceled then
            // fails.
            cancellationToken.Register(() => _tcs.TrySetCanceled());
            var definition = new DSearchDefinition
            {
                Id = Guid.NewGuid(),
                Request =
                {
                    SearchKind = SearchKind.SearchAnywhere,
                    SearchString = BuildQueryString(_value, _type.Id)
                }
            };
            _repository.AddSearch(definition, this);
            // This handler is the fallback result path for when the connection fails before a
            // final batch arrives.
            _connectionListener.ConnectionStateChanged += OnConnectionStateChanged;
            return _tcs.Task;
        }

        private void OnConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            if (e.State == ConnectionState.Error || e.State == ConnectionState.Offline)
            {
                _connectionListener.ConnectionStateChanged -= OnConnectionStateChanged;
                // These ids are not filtered by attribute value, unlike the ids on the
                // loaded-objects path.
                var checkResult = new ValueCheckingResult(_attribute, _value, _local);
                _tcs.TrySetResult(checkResult);
            }
        }

        public void UpdateSearchResult(Guid searchDefinitionId, IEnumerable<Guid> found, long totalResults, SearchResultKind searchResultsKind)
        {
            var ids = found.ToList();
            if (searchResultsKind == SearchResultKind.Local)
            {
                _local.AddRange(ids);
            }
            
            // While online, local hits are only buffered and the method waits for a non-local
            // batch; while offline, local hits are treated as final.
            if (_connectionListener.IsOnline && searchResultsKind == SearchResultKind.Local)
            {
                return;
            }
            _connectionListener.ConnectionStateChanged -= OnConnectionStateChanged;

            if (ids.Count == 0)
            {
                UniquenessSearchResultObjectsLoaded(Enumerable.Empty<IObject>());
            }

            var loader = new ObjectsLoader(_repository, _connectionListener, null, OperationPriority.Normal);
            loader.Load(ids, UniquenessSearchResultObjectsLoaded, () => UniquenessSearchResultObjectsLoaded(Enumerable.Empty<IObject>()));
        }

        public void UniquenessSearchResultObjectsLoaded(IEnumerable<IObject> objects)
        {
            // Equals(object, object) compares boxed values by value. An object whose attribute
            // holds "A-1" matches the value "A-1", while one that lacks the attribute or holds
            // "A-10" is dropped.
            var filtered = objects.Where(x => x.Attributes.ContainsKey(_attribute.Name) && Equals(x.Attributes[_attribute.Name].Value, _value));
            var checkResult = new ValueCheckingResult(_attribute, _value, filtered.Select(x => x.Id));
            _tcs.TrySetResult(checkResult);
        }
    }
}
