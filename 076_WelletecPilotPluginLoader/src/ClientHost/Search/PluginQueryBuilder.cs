/*
 * Builds up a Lucene query string together with side settings (type filter, sort keys, result cap,
 * context object and context search strings) that the search code reads. Must and MustNot append
 * clauses prefixed with + or -, and Build returns the query text paired with the type filter; the
 * other settings are read through properties. The fluent methods return the same instance, so
 * chained calls all change one shared state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Welletec.Pilot.ClientCore.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Search.Tools;

namespace Welletec.Pilot.PluginLoader.ClientHost.Search
{
    /// <summary>
    /// One sort key, a field and its direction, which ObservableSearch turns into a repository sort
    /// definition.
    /// </summary>
    public class PluginSortDefinition
    {
        public INamedField SortField { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }

    public class PluginQueryBuilder : IQueryBuilder
    {
        private readonly StringBuilder _query = new StringBuilder();
        private string _typeFilter;
        private readonly List<PluginSortDefinition> _sortDefinitions = new List<PluginSortDefinition>();
        public int MaxPageResults { get; private set; }
        public Guid ContextObjectId { get; private set; }

        public List<PluginSortDefinition> SortDefinitions
        {
            get { return _sortDefinitions; }
        }

        /// <summary>
        /// Preset for documents: it requires objects that are alive or frozen and sets the
        /// "documents" type filter.
        /// </summary>
        public static PluginQueryBuilder CreateObjectQueryBuilder(IProjectionsRepository repository)
        {
            var queryBuilder = new PluginQueryBuilder();
            queryBuilder.Must(ObjectFields.ObjectState.BeAnyOf(ObjectState.Alive, ObjectState.Frozen));
            queryBuilder.WithTypeFilter("documents");
            return queryBuilder;
        }

        [Obsolete]
        public static PluginQueryBuilder CreateTaskQueryBuilder(IProjectionsRepository repository)
        {
            throw new NotSupportedException("Use next task instead");
        }

        public static PluginQueryBuilder CreateEmptyQueryBuilder()
        {
            return new PluginQueryBuilder();
        }

        public IQueryBuilder Must(ISearchTerm term)
        {
            // Each clause begins with a space so clauses stay separate; e.g. terms rendering as a
            // and b give " +a +b".
            _query.Append(" +" + term.ToLuceneString());
            return this;
        }

        public IQueryBuilder MustNot(ISearchTerm term)
        {
            _query.Append(" -" + term.ToLuceneString());
            return this;
        }

        public IQueryBuilder SortBy(INamedField field, ListSortDirection direction)
        {
            if (field == null)
                throw new ArgumentNullException("field");
            _sortDefinitions.Add(new PluginSortDefinition
            {
                SortField = field,
                SortDirection = direction
            });
            return this;
        }

        public IQueryBuilder MaxResults(int result)
        {
            MaxPageResults = result;
            return this;
        }

        public IQueryBuilder InContext(Guid id)
        {
            ContextObjectId = id;
            return this;
        }


        /// <summary>
        /// Appended as is, with no leading space or operator, so the caller must supply any
        /// separator.
        /// </summary>
        public IQueryBuilder AppendPlainQuery(string luceneQuery)
        {
            _query.Append(luceneQuery);
            return this;
        }

        /// <summary>
        /// A later call replaces the earlier filter rather than combining with it.
        /// </summary>
        public IQueryBuilder WithTypeFilter(string typeFilter)
        {
            _typeFilter = typeFilter;
            return this;
        }

        public IQueryBuilder MustAnyOf(params ISearchTerm[] terms)
        {
            // Unlike MustNotAnyOf, this keeps empty term strings and appends the + clause even
            // when the term list is empty.
            var lazyTerms = LuceneHelper.JoinOr(terms.Select(x => x.ToLuceneString()));
            _query.Append(" +" + lazyTerms);
            return this;
        }
        
        public IQueryBuilder MustNotAnyOf(params ISearchTerm[] terms)
        {
            // Empty renderings are dropped, and when none remain nothing is appended, so an empty
            // exclusion never reaches the query.
            var builtTerms = terms.Select(x => x.ToLuceneString()).Where(x=>!string.IsNullOrEmpty(x)).ToList();
            if (builtTerms.Any())
            {
                var lazyTerms = LuceneHelper.JoinOr(builtTerms);
                _query.Append(" -" + lazyTerms);
            }
            return this;
        }


        public List<string> ContextSearchStrings { get; set; }

        /// <summary>
        /// The type filter is null unless WithTypeFilter was called.
        /// </summary>
        public (string,string) Build()
        {
            return (_query.ToString(), _typeFilter);
        }

        /// <summary>
        /// Gives only the query text, without the type filter or other settings.
        /// </summary>
        public override string ToString()
        {
            return _query.ToString();
        }
    }
}
