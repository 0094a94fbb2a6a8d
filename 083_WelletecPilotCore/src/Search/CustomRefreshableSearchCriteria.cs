/*
 * Search criteria that can run a search and then decide whether later changes require running it
 * again. The main and context queries are parsed lazily, on first use, with the index's analyzer.
 * Run combines them with a context filter and, for a non-admin person, an access filter.
 * AffectsResult replays a changed object's old and new state through the query runners, and it
 * also reacts to changes in the person's admin flag or org units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core.Search.QueryRunner;
using Welletec.Pilot.DataClasses;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Search;

namespace Welletec.Pilot.Core.Search
{
    public class CustomRefreshableSearchCriteria : ISearchCriteria
    {
        private CachedQuery _query;
        private readonly DSearchRequest _request;
        private readonly ISortFactory _sortFactory;
        private readonly IInheritableAccessLookup _accessLookup;
        private readonly List<CachedQuery> _contextQueries = new List<CachedQuery>();
        /// <summary>
        /// The person is replaced whenever AffectsResult(INPerson) sees the same id, so later runs
        /// use the updated access data.
        /// </summary>
        private INPerson _person;

        public CustomRefreshableSearchCriteria(DSearchRequest request, ISortFactory sortFactory)
            : this(request, null, sortFactory, null)
        {
        }

        /// <summary>
        /// Критерий с проверкой доступа. Без человека доступ не проверяется.
        /// </summary>
        public CustomRefreshableSearchCriteria(DSearchRequest request, INPerson person, ISortFactory sortFactory,
            IInheritableAccessLookup accessLookup)
        {
            _request = request;
            _person = person;
            _sortFactory = sortFactory;
            _accessLookup = accessLookup;
        }

        public bool IsRefreshable => true;

        public ISearchResult Run(IObjectSearchIndex searchIndex)
        {
            InitializeQuery(searchIndex.Analyzer);
            // The context filter is built only when context strings exist, so a plain search runs
            // without one.
            var contextFilter = _contextQueries.Any() 
                ? ContextSearcher.CreateContextFilter(_contextQueries.Select(x => x.Query), searchIndex) 
                : null;

            // The filter is null when there is no person, no lookup, or an admin person, and in
            // that case the search is not restricted.
            var accessFilter = AccessScope.CreateFilter(_person, _accessLookup, _request.MaxResults);
            return searchIndex.Search(_query.Query, contextFilter, _request.TypeFilter, _sortFactory, _request.MaxResults, accessFilter, 0);
        }

        public bool AffectsResult(INChange change, IObjectSearchIndex searchIndex)
        {
            InitializeQuery(searchIndex.Analyzer);

            if (AffectsResultCore(change, _query.Runner, _query.FieldFilter))
                return true;

            if (_contextQueries.Any(x => AffectsResultCore(change, x.Runner, x.FieldFilter)))
                return true;

            return false;
        }

        private static bool AffectsResultCore(INChange change, IQueryRunner runner, IFieldFilter fieldFilter)
        {
            if (runner == null)
                return false;

            int count = 0;
            if (change.Old != null)
            {
                var doc = new Document();
                // Only the fields the runner reads are copied into the document, which keeps the
                // per-change check small.
                doc.Fill(change.Old, fieldFilter);
                if (runner.Run(doc))
                    ++count;
            }
            if (change.New != null)
            {
                var doc = new Document();
                doc.Fill(change.New, fieldFilter);
                if (runner.Run(doc))
                    ++count;
            }

            // Exactly one match means the object entered or left the results. If both the old and
            // new states match, as in an edit that keeps the object matching, the result set does
            // not change.
            return count == 1;
        }

        private void InitializeQuery(Analyzer analyzer)
        {
            if (_query == null)
            {
                _query = CreateCachedQuery(_request.SearchString, analyzer);
            }

            // Context queries are built only once. The empty check keeps later calls from
            // appending duplicates.
            if (!_contextQueries.Any() && _request.ContextSearchStrings.Any())
            {
                _contextQueries.AddRange(_request.ContextSearchStrings.Select(x => CreateCachedQuery(x, analyzer)));
            }
        }

        private static CachedQuery CreateCachedQuery(string searchString, Analyzer analyzer)
        {
            var query= searchString.ParseQuery(analyzer);
            var queryRunner = new QueryRunnerFactory().Create(query, analyzer);
            var fieldFilter = new QueryRunnerFieldFilter(queryRunner);
            return new CachedQuery(query, queryRunner, fieldFilter);
        }

        /// <summary>
        /// Возвращает true, если данные о пользователе изменились и поиск нужно обновить 
        /// </summary>
        public bool AffectsResult(INPerson person)
        {
            // Критерий без человека или с другим человеком не затрагивается
            if (_person == null || _person.Id != person.Id)
                return false;

            var wasAdmin = _person.IsAdmin;
            var wasOrgUnits = _person.AllOrgUnits;

            // Запоминаем новые данные человека; результаты нужно обновить,
            // если поменялись признак администратора или оргединицы.
            _person = person;
            // Without an access lookup, no filter is ever applied, so changes to the person's
            // access do not affect results.
            if (_accessLookup == null)
                return false;
            if (wasAdmin != person.IsAdmin)
                return true;
            // The sets are compared, so the order and duplicates of org unit ids make no
            // difference: [1, 2] and [2, 1, 1] count as unchanged.
            return !new HashSet<int>(wasOrgUnits).SetEquals(person.AllOrgUnits);
        }

        private class QueryRunnerFieldFilter : IFieldFilter
        {
            private readonly HashSet<string> _fieldNames;

            public QueryRunnerFieldFilter(IQueryRunner queryRunner)
            {
                if (queryRunner == null)
                    throw new ArgumentNullException(nameof(queryRunner));

                var list = queryRunner.ExtractFieldNames();
                // The extracted set is reused when it already is a HashSet, and copied otherwise.
                _fieldNames = list as HashSet<string> ?? new HashSet<string>(list);
            }

            public bool Accept(string fieldName)
            {
                return _fieldNames.Contains(fieldName);
            }

            public bool AcceptAttr(int typeId, string name)
            {
                // Attributes are never filtered out. Only plain field names are restricted.
                return true;
            }
        }
    }
}
