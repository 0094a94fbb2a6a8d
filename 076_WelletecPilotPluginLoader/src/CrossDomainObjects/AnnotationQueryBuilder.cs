/*
 * Builds an annotation search string by appending tokens from SearchTokenAliases. Keyword and type
 * filters go through QueryBuilderBase setters, and every method returns the builder for chaining.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.PluginLoader.ClientHost;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.CrossDomainObjects
{
    public class AnnotationQueryBuilder : QueryBuilderBase, IAnnotationQueryBuilder
    {
        public IAnnotationQueryBuilder WithKeyword(string keyword)
        {
            SetKeyword(keyword);
            return this;
        }

        public IAnnotationQueryBuilder WithQuotedKeyword(string keyword)
        {
            SetQuotedKeyword(keyword);
            return this;
        }

        public IAnnotationQueryBuilder WithType(int typeId)
        {
            SetType(typeId);
            return this;
        }

        public IAnnotationQueryBuilder WithTypes(IEnumerable<int> typeIds)
        {
            SetTypes(typeIds);
            return this;
        }

        /// <summary>
        /// Writes directly into _searchString, in this order: the context alias, a whitespace
        /// alias, the current-version token, the end alias, and a trailing whitespace alias that
        /// keeps the next appended token separate. Calling it twice appends the whole group twice.
        /// </summary>
        public IAnnotationQueryBuilder WithCurrentVersion()
        {
            _searchString.Append(SearchTokenAliases.ContextSearchAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            _searchString.Append(SearchTokenAliases.CurrentVersionTokenAlias);
            _searchString.Append(SearchTokenAliases.EndAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            return this;
        }
    }
}
