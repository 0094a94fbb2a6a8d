using System;
using System.Collections.Generic;
using System.Threading;
using Welletec.Pilot.Core.Search.QueryRunner;
using Welletec.Pilot.DataClasses;
using log4net;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Queries;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// The object search index: one document per object, keyed by the DObject.Id term, built by
    /// Document.Fill. Writes go through a tracking writer and each search first waits until the
    /// searcher reflects the latest write; commits are left to the commiter.
    /// </summary>
    public class SearchIndex : IObjectSearchIndex
    {
        /// <summary>
        /// Hits collected when a search gives no positive limit, and the most any search collects.
        /// </summary>
        public const int MAX_COUNT_LIMIT = 10000;

        private readonly ILog _logger = LogManager.GetLogger(typeof(SearchIndex));
        private readonly Analyzer _analyzer;
        private readonly FSDirectory _index;
        private readonly IndexWriter _writer;
        private readonly SearchIndexCommiter _commiter;
        private readonly ISearchTypesCache _typesCache;
        private readonly TrackingIndexWriter _trackingIndexWriter;
        private readonly SearcherManager _searcherManager;
        private readonly ControlledRealTimeReopenThread<IndexSearcher> _reopenThread;
        /// <summary>
        /// Reused by Update, which runs under _writeLocker, so one document is filled at a time.
        /// </summary>
        private readonly ObjectsFieldsCache _fields = new ObjectsFieldsCache();
        private readonly object _writeLocker = new object();
        private readonly object _reopenLocker = new object();
        /// <summary>
        /// Writer generation that searches wait for; raised by each write.
        /// </summary>
        private long _reopenToken;
        private bool _isDisposed;

        /// <summary>
        /// An index without a types cache: searches with a types filter throw, and every attribute
        /// is indexed.
        /// </summary>
        public SearchIndex(string indexDirectory, bool fixIndex)
            : this(indexDirectory, new IndexFactory(), null, fixIndex)
        {
        }

        public SearchIndex(string indexDirectory, IIndexFactory indexFactory, ISearchTypesCache typesCache, bool fixIndex = false)
        {
            if (indexDirectory == null) throw new ArgumentNullException(nameof(indexDirectory));
            if (indexFactory == null) throw new ArgumentNullException(nameof(indexFactory));

            _typesCache = typesCache;
            _analyzer = CreateAnalyzer();
            _index = indexFactory.Create(indexDirectory, fixIndex, _logger);
            _writer = indexFactory.CreateWriter(_index, _analyzer);
            _commiter = new SearchIndexCommiter(new IndexWriterWrapper(_writer), 5000, 2000);

            _trackingIndexWriter = new TrackingIndexWriter(_writer);
            _searcherManager = new SearcherManager(_writer, true, null);
            _reopenThread = new ControlledRealTimeReopenThread<IndexSearcher>(_trackingIndexWriter, _searcherManager, 3.0, 0.01);
            _reopenThread.Start();
        }

        /// <summary>
        /// The analyzer of the object index. The in-memory query runners use the same one, so a
        /// query matches a single object exactly as it matches the index.
        /// </summary>
        public static Analyzer CreateAnalyzer()
        {
            return ObjectQueryRunner.CreateAnalyzer();
        }

        /// <summary>
        /// The number of hits a search asking for maxResults collects: maxResults itself, or
        /// MAX_COUNT_LIMIT when maxResults is zero, negative or larger.
        /// </summary>
        public static int CountLimit(int maxResults)
        {
            if (maxResults <= 0 || maxResults > MAX_COUNT_LIMIT)
                return MAX_COUNT_LIMIT;
            return maxResults;
        }

        public Analyzer Analyzer => _analyzer;

        public string IndexFolder => _index.Directory.FullName;

        public event EventHandler OnCommit
        {
            add => _commiter.OnCommit += value;
            remove => _commiter.OnCommit -= value;
        }

        public void Clear()
        {
            lock (_writeLocker)
            {
                Interlocked.Exchange(ref _reopenToken, _trackingIndexWriter.DeleteAll());
                _writer.Commit();
            }
        }

        /// <summary>
        /// Writes the new version of the object, or removes the object when the change has no new
        /// version or the new version is permanently deleted. Returns true when the index was
        /// written.
        /// </summary>
        public bool Update(INChange change)
        {
            if (change == null) throw new ArgumentNullException(nameof(change));

            var obj = change.New ?? change.Old;
            if (obj == null)
                return false;

            var idTerm = new Term(FieldNames.ID, FieldNames.GuidTerm(obj.Id));
            long token;
            lock (_writeLocker)
            {
                if (change.New == null || change.New.StateInfo?.State == ObjectState.DeletedPermanently)
                {
                    token = _trackingIndexWriter.DeleteDocuments(idTerm);
                }
                else
                {
                    var document = new Document();
                    document.Fill(change.New, _typesCache == null ? null : new TypesCacheFieldFilter(_typesCache), _fields);
                    token = _trackingIndexWriter.UpdateDocument(idTerm, document);
                }
            }

            RaiseReopenToken(token);
            _commiter.OnWriteActivity();
            return true;
        }

        /// <summary>
        /// The filter, the types filter and the access filter must all pass. The access filter is
        /// checked last, only on documents the query and the other filters let through, so its
        /// budget is spent on candidates alone. countLimit, when positive, further caps the hits
        /// collected.
        /// </summary>
        public ISearchResult Search(Query query, Filter filter, string typesFilter, ISortFactory sortFactory, int n,
            Filter accessFilter = null, int countLimit = 0)
        {
            if (query == null) throw new ArgumentNullException(nameof(query));

            var limit = CountLimit(n);
            if (countLimit > 0)
                limit = Math.Min(limit, countLimit);

            var effectiveQuery = accessFilter == null
                ? query
                : new FilteredQuery(query, accessFilter, FilteredQuery.QUERY_FIRST_FILTER_STRATEGY);
            var effectiveFilter = And(filter, GetTypesFilter(typesFilter));
            var sort = sortFactory?.Create();

            var searchToken = Interlocked.Read(ref _reopenToken);
            lock (_reopenLocker) _reopenThread.WaitForGeneration(searchToken);

            IndexSearcher searcher = null;
            try
            {
                searcher = _searcherManager.Acquire();
                var docs = sort == null
                    ? searcher.Search(effectiveQuery, effectiveFilter, limit)
                    : searcher.Search(effectiveQuery, effectiveFilter, limit, sort);

                var ids = new List<Guid>(docs.ScoreDocs.Length);
                foreach (var scoreDoc in docs.ScoreDocs)
                    ids.Add(Guid.Parse(searcher.Doc(scoreDoc.Doc).Get(FieldNames.ID)));
                return new SearchResult(ids, docs.TotalHits);
            }
            catch (ObjectDisposedException e)
            {
                _logger.Debug("Object search on a closing index", e);
                return SearchResult.Error();
            }
            catch (Exception e)
            {
                _logger.Error($"Object search failed: {SearchDiagnostics.Describe(query)}", e);
                return SearchResult.Error();
            }
            finally
            {
                if (searcher != null) _searcherManager.Release(searcher);
            }
        }

        /// <summary>
        /// Matches the descendants of the objects the parent query finds: the documents whose
        /// context holds one of their ids. Null when the parent query finds nothing.
        /// </summary>
        public Query CreateDescendantsQuery(Query parentQuery)
        {
            if (parentQuery == null) throw new ArgumentNullException(nameof(parentQuery));

            var searchToken = Interlocked.Read(ref _reopenToken);
            lock (_reopenLocker) _reopenThread.WaitForGeneration(searchToken);

            var searcher = _searcherManager.Acquire();
            try
            {
                var docs = searcher.Search(parentQuery, MAX_COUNT_LIMIT);
                if (docs.ScoreDocs.Length == 0)
                    return null;

                var terms = new List<BytesRef>(docs.ScoreDocs.Length);
                foreach (var scoreDoc in docs.ScoreDocs)
                    terms.Add(new BytesRef(searcher.Doc(scoreDoc.Doc).Get(FieldNames.ID)));
                return new ConstantScoreQuery(new TermsFilter(FieldNames.CONTEXT, terms));
            }
            finally
            {
                _searcherManager.Release(searcher);
            }
        }

        private Filter GetTypesFilter(string typesFilter)
        {
            if (typesFilter == null)
                return null;
            if (_typesCache == null)
                throw new InvalidOperationException("The search index has no types cache, so the types filter cannot be applied.");
            return _typesCache.GetTypeFilter(typesFilter);
        }

        private static Filter And(Filter first, Filter second)
        {
            if (first == null) return second;
            if (second == null) return first;

            var result = new BooleanFilter();
            result.Add(first, Occur.MUST);
            result.Add(second, Occur.MUST);
            return result;
        }

        private void RaiseReopenToken(long token)
        {
            // Only moves forward, so writers finishing out of order cannot make a search wait for
            // an older generation.
            long current;
            do
            {
                current = Interlocked.Read(ref _reopenToken);
                if (token <= current)
                    return;
            } while (Interlocked.CompareExchange(ref _reopenToken, token, current) != current);
        }

        /// <summary>
        /// Dispose order: the reopen thread and commiter stop before the searcher manager and the
        /// writer they use, and the writer closes before its directory. A second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;

            _reopenThread.Dispose();
            _commiter.Dispose();
            _searcherManager.Dispose();
            _writer.Dispose();
            _analyzer.Dispose();
            _index.Dispose();
            _isDisposed = true;
        }

        /// <summary>
        /// Leaves out the attributes the types cache says not to index; every other field passes,
        /// and so does every attribute while the cache has no types yet (a new local cache before
        /// its metadata).
        /// </summary>
        private sealed class TypesCacheFieldFilter : IFieldFilter
        {
            private readonly ISearchTypesCache _typesCache;

            public TypesCacheFieldFilter(ISearchTypesCache typesCache)
            {
                _typesCache = typesCache;
            }

            public bool Accept(string fieldName)
            {
                return true;
            }

            public bool AcceptAttr(int typeId, string name)
            {
                return _typesCache.Types == null || !_typesCache.ShouldIgnoreAttribute(typeId, name);
            }
        }
    }
}
