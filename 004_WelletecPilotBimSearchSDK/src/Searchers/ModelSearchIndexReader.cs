/*
 * Combines per-part index readers into one searchable set keyed by model part id. AddIndex and
 * RemoveIndex manage a concurrent map of ModelPartSearchIndexReader instances. Search builds a
 * single SQL query from a SearchSetState, runs it against every part or a chosen subset, and
 * merges the hits. Property lookups likewise merge or group what the readers report, and Dispose
 * releases every reader.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Bim.Search.SDK.Builders;
using Welletec.Pilot.Bim.Search.SDK.ModelProperties;
using Welletec.Pilot.Bim.Search.SDK.Serialization;

namespace Welletec.Pilot.Bim.Search.SDK.Searchers
{
    public class ModelSearchIndexReader : IModelSearchIndexReader, IModelSearchPropertiesProvider, IDisposable
    {
        /// <summary>
        /// A concurrent map lets parts be added or removed while other threads enumerate it;
        /// enumeration does not throw when entries change meanwhile.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ModelPartSearchIndexReader> _indexes = new ConcurrentDictionary<Guid, ModelPartSearchIndexReader>();

        /// <summary>
        /// The reader opens its file at once, so a missing file throws here and nothing is stored;
        /// an id already present has its stored reader replaced.
        /// </summary>
        public void AddIndex(Guid modelPartId, string modelPartIndexBmFile)
        {
            var indexReader = new ModelPartSearchIndexReader(modelPartId, modelPartIndexBmFile);
            _indexes[modelPartId] = indexReader;
        }

        /// <summary>
        /// Unknown ids are ignored; a found reader is taken out of the map before it is disposed,
        /// so later searches no longer reach it.
        /// </summary>
        public void RemoveIndex(Guid modelPartId)
        {
            if (!_indexes.TryRemove(modelPartId, out var modelPartIndexReader))
            {
                return;
            }

            modelPartIndexReader.Dispose();

        }

        public IEnumerable<ModelSearchResult> Search(SearchSetState searchSetState, int n = 10)
        {
            return Search(searchSetState, null, n);
        }

        /// <summary>
        /// A null modelPartIdsToSearchIn means every registered part, while an empty collection
        /// searches none. Sequences that are not already collections are copied to an array.
        /// </summary>
        public IEnumerable<ModelSearchResult> Search(SearchSetState searchSetState, IEnumerable<Guid> modelPartIdsToSearchIn, int n = 10)
        {
            var builder = new SearchSetQueryBuilder();
            var sqlQuery = builder.BuildQuery(searchSetState);
            var modelPartIds = modelPartIdsToSearchIn as IReadOnlyCollection<Guid> ?? modelPartIdsToSearchIn?.ToArray();
            return SearchCore(sqlQuery, n, modelPartIds);
        }

        /// <summary>
        /// queryHits applies to each part separately, so n = 10 over three parts can return up to
        /// 30 results. Ids without a registered reader are skipped.
        /// </summary>
        private IReadOnlyCollection<ModelSearchResult> SearchCore(string sqlQuery,
            int queryHits,
            IReadOnlyCollection<Guid> modelPartIdsToSearchIn = null)
        {
            var results = new HashSet<ModelSearchResult>();
            // An empty or whitespace query yields an empty set rather than reaching a reader,
            // whose Search would throw on it.
            if (string.IsNullOrWhiteSpace(sqlQuery))
            {
                return results;
            }

            if (modelPartIdsToSearchIn != null)
            {
                foreach (var partId in modelPartIdsToSearchIn)
                {
                    if (_indexes.TryGetValue(partId, out var slot))
                    {
                        results.UnionWith(slot.Search(sqlQuery, queryHits));
                    }
                }
            }
            else
                foreach (var index in _indexes)
                {
                    results.UnionWith(index.Value.Search(sqlQuery, queryHits));
                }


            return results;
        }

        [Obsolete("Use GetSearchProperties method instead")]
        public IReadOnlyCollection<SearchProperty> GetProperties()
        {
            var result = new HashSet<SearchProperty>();
            foreach (var model in _indexes)
            {
                result.UnionWith(model.Value.GetProperties());
            }

            return result;
        }

        /// <summary>
        /// Only ids with a registered reader become keys; the same id appearing twice in
        /// modelPartIds makes Dictionary.Add throw ArgumentException.
        /// </summary>
        [Obsolete("Use GetSearchPropertiesByModelParts method instead")]
        public IReadOnlyDictionary<Guid, IEnumerable<SearchProperty>> GetPropertiesByModelParts(IEnumerable<Guid> modelPartIds)
        {
            var result = new Dictionary<Guid, IEnumerable<SearchProperty>>();

            foreach (var partId in modelPartIds)
            {
                if (_indexes.TryGetValue(partId, out var slot))
                {
                    result.Add(partId, slot.GetProperties());
                }
            }

            return result;
        }

        /// <summary>
        /// Merges the properties of all parts, keeping one of each under ModelSearchProperty's
        /// equality.
        /// </summary>
        public IReadOnlyCollection<ModelSearchProperty> GetSearchProperties()
        {
            var result = new HashSet<ModelSearchProperty>();
            foreach (var model in _indexes)
            {
                result.UnionWith(model.Value.GetSearchProperties());
            }

            return result;
        }

        public IReadOnlyDictionary<Guid, IEnumerable<ModelSearchProperty>> GetSearchPropertiesByModelParts(
          IEnumerable<Guid> modelPartIds)
        {
            var result = new Dictionary<Guid, IEnumerable<ModelSearchProperty>>();

            foreach (var partId in modelPartIds)
            {
                if (_indexes.TryGetValue(partId, out var slot))
                {
                    result.Add(partId, slot.GetSearchProperties());
                }
            }

            return result;
        }

        /// <summary>
        /// Every reader is disposed before the map is cleared, after which new AddIndex calls start
        /// from an empty set.
        /// </summary>
        public void Dispose()
        {
            foreach (var index in _indexes)
            {
                index.Value.Dispose();
            }

            _indexes.Clear();
        }
    }
}
