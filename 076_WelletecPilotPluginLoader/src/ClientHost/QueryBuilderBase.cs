/*
 * Base for query builders that build one search string by appending token fragments to a shared
 * StringBuilder. ToString returns everything appended so far. Every setter ends its fragment with
 * the whitespace alias, so successive calls join into one query in call order. Nothing is ever
 * removed.
 */
using System.Linq;
using System.Text;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    public abstract class QueryBuilderBase
    {
        protected readonly StringBuilder _searchString = new StringBuilder();

        public override string ToString()
        {
            return _searchString.ToString();
        }

        protected void SetType(int typeId)
        {
            _searchString.Append(SearchTokenAliases.TypeTokenAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            _searchString.Append(typeId);
            _searchString.Append(SearchTokenAliases.EndAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
        }

        /// <summary>
        /// Writes all ids into one type token. For ids 3 and 7 the order is type alias, whitespace,
        /// 3, separator, whitespace, 7, end alias, whitespace. No separator follows the last id. An
        /// empty sequence yields only the type alias, whitespace, end alias and whitespace.
        /// </summary>
        protected void SetTypes(System.Collections.Generic.IEnumerable<int> typeIds)
        {
            // Materialised once so the loop can use Length and indexes and the sequence is
            // enumerated only once.
            var types = typeIds.ToArray();
            _searchString.Append(SearchTokenAliases.TypeTokenAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
            for (int i = 0; i < types.Length; i++)
            {
                _searchString.Append(types[i]);
                if (i != types.Length - 1)
                {
                    _searchString.Append(SearchTokenAliases.SeparatorAlias);
                    _searchString.Append(SearchTokenAliases.WhitespaceAlias);
                }
            }

            _searchString.Append(SearchTokenAliases.EndAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
        }

        protected void SetKeyword(string keyword)
        {
            _searchString.Append(keyword);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
        }

        /// <summary>
        /// Wraps the keyword in double-quote aliases and appends the keyword itself unchanged.
        /// </summary>
        protected void SetQuotedKeyword(string keyword)
        {
            _searchString.Append(SearchTokenAliases.DoubleQuotesAlias);
            _searchString.Append(keyword);
            _searchString.Append(SearchTokenAliases.DoubleQuotesAlias);
            _searchString.Append(SearchTokenAliases.WhitespaceAlias);
        }
    }
}
