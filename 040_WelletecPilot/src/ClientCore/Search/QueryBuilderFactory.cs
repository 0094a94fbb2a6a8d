/*
 * Builds a Lucene query string from search terms and pairs it with an optional type filter. Static
 * factories create a builder, optionally preset a filter and a first clause, and return it.
 * Callers then chain the clause methods, each of which appends a space, a + or - sign and the
 * rendered term, and finally call Build. Terms whose text is null or empty are skipped.
 */
using Welletec.Pilot.Common.Search;
using ISearchTerm = Welletec.Pilot.SDK.ISearchTerm;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.SDK.Search.Tools;
using System;
using System.Linq;
using System.Text;

namespace Welletec.Pilot.ClientCore.Search
{
    public class QueryBuilderFactory : IQueryBuilder
    {
        /// <summary>
        /// Grows with each clause and is never cleared, so repeated Build calls also include the
        /// earlier clauses.
        /// </summary>
        private readonly StringBuilder _query = new StringBuilder();
        /// <summary>
        /// Stays null unless WithTypeFilter runs; the object factories set documents, while the
        /// files and empty builders leave it null.
        /// </summary>
        private string _typeFilter;

        [Obsolete("Use CreateObjectQueryBuilder method without IBackend parameter instead")]
        public static IQueryBuilder CreateObjectQueryBuilder(IBackend backend, ObjectState[] objectStates)
        {
            var builder = new QueryBuilderFactory().WithTypeFilter("documents");
            builder.Must(ObjectFields.ObjectState.BeAnyOf(objectStates.ToArray()));
            return builder;
        }

        public static IQueryBuilder CreateObjectQueryBuilder(ObjectState[] objectStates)
        {
            var builder = new QueryBuilderFactory().WithTypeFilter("documents");
            // objectStates must not be null, because ToArray on null throws ArgumentNullException.
            builder.Must(ObjectFields.ObjectState.BeAnyOf(objectStates.ToArray()));
            return builder;
        }

        [Obsolete("Use CreateFilesQueryBuilder method without parameters instead")]
        public static IQueryBuilder CreateFilesQueryBuilder(IBackend backend) => CreateFilesQueryBuilder();

        public static IQueryBuilder CreateFilesQueryBuilder()
        {
            var builder = new QueryBuilderFactory();
            builder.Must(FileFields.FileContent.Exists());
            return builder;
        }

        public static IQueryBuilder CreateEmptyQueryBuilder()
        {
            return new QueryBuilderFactory();
        }

        /// <summary>
        /// Private, so builders come only from the static factories.
        /// </summary>
        private QueryBuilderFactory()
        {
        }

        public IQueryBuilder Must(ISearchTerm term)
        {
            // The term must not be null. For example, a term rendering a:1 makes the query "
            // +a:1", and a later MustNot rendering b:2 turns it into " +a:1 -b:2".
            var luceneText = term.ToLuceneString();
            if (!string.IsNullOrEmpty(luceneText))
                _query.Append(" +" + luceneText);

            return this;
        }

        public IQueryBuilder MustNot(ISearchTerm term)
        {
            var luceneText = term.ToLuceneString();
            if (!string.IsNullOrEmpty(luceneText))
                _query.Append(" -" + luceneText);

            return this;
        }

        public IQueryBuilder MustAnyOf(params ISearchTerm[] terms)
        {
            // Empty renderings are removed before the join, so nothing is appended when no terms
            // are given or all of them render empty.
            var list = terms.Select(x => x.ToLuceneString()).Where(x => !string.IsNullOrEmpty(x)).ToList();
            if (list.Any())
            {
                var join = LuceneHelper.JoinOr(list);
                _query.Append(" +" + join);
            }

            return this;
        }

        public IQueryBuilder MustNotAnyOf(params ISearchTerm[] terms)
        {
            var list = terms.Select(x => x.ToLuceneString()).Where(x => !string.IsNullOrEmpty(x)).ToList();
            if (list.Any())
            {
                var join = LuceneHelper.JoinOr(list);
                _query.Append(" -" + join);
            }

            return this;
        }

        public IQueryBuilder WithTypeFilter(string typeFilter)
        {
            _typeFilter = typeFilter;
            return this;
        }

        /// <summary>
        /// Returns the text with its leading space together with the filter; ToString returns only
        /// the text.
        /// </summary>
        public (string query, string typeFilter) Build()
        {
            return (_query.ToString(), _typeFilter);
        }

        public override string ToString()
        {
            return _query.ToString();
        }
    }
}
