/*
 * Base for search grammar contexts. Subclasses supply preset items, next-token validation, the
 * expression factory and the invariant-culture context. Shared code converts an expression to an
 * invariant string, and parses such a string back.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    abstract class SearchExpressionContextBase : ISearchExpressionContext
    {
        public const string INHERITED_ATTRIBUTE_SEPARATOR = " @ ";

        public abstract IEnumerable<IPresetItem> GetPresetItems(IToken target);

        public abstract IList<IToken> ValidateNextTokens(ISearchExpression expression, IToken token, IList<IToken> nextTokens);

        /// <summary>
        /// Keywords write their SerializationAlias, and arguments write Id, or Value when Id is
        /// null. Example: a keyword with alias "type" followed by an argument whose Id is null and
        /// whose Value is "abc" gives "typeabc". Any other token type throws
        /// InvalidOperationException.
        /// </summary>
        public string ToInvariantExpressionString(ISearchExpression expression)
        {
            var result = new StringBuilder();
            foreach (var token in expression.Tokens)
            {
                var keywordToken = token as IKeywordToken;
                if (keywordToken != null)
                    result.Append(keywordToken.SerializationAlias);
                else
                {
                    var argument = token as IArgumentToken;
                    if (argument != null)
                        result.Append(argument.Id ?? argument.Value);
                    else
                        throw new InvalidOperationException("unknown token class");
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Parses with InvariantCultureContext, because the input is an invariant string such as
        /// one produced by ToInvariantExpressionString.
        /// </summary>
        public ISearchExpression ToLocalizedExpression(string invariantExpressionString)
        {
            return SearchExpressionFactory.Parse(
                invariantExpressionString, InvariantCultureContext);
        }

        public abstract ISearchExpressionFactory SearchExpressionFactory { get; }
        public abstract ISearchExpressionContext InvariantCultureContext { get; }
        public abstract bool IsInvariantCulture { get; }
    }
}
