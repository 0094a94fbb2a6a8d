/*
 * A keyword token in sort expressions that marks the most recently added sort criterion as
 * ascending. After this keyword, only a sort-list end token or a comma token may follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens
{
    public class AscendingToken : KeywordToken
    {
        public override string Alias { get { return SearchTokenAliases.AscendingTokenAlias; } }

        public override string Hint { get { return Resources.AscendingTokenHint; } }

        public override string SerializationAlias { get { return SearchTokenAliases.AscendingTokenAlias; } }

        /// <summary>
        /// Lists the only token types allowed after this keyword; a new list is built on each
        /// access.
        /// </summary>
        protected override List<Type> ValidNextTypes
        {
            get
            {
                return new List<Type>()
                {
                    typeof(SortByEndToken),
                    typeof(SortByCommaToken)
                };
            }
        }

        /// <summary>
        /// Runs the base update first, then requires the "SortCriterias" context entry to hold a
        /// non-empty List&lt;SortCriteria&gt;: Last() throws on an empty list, and the cast fails
        /// for any other type.
        /// </summary>
        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);

            ((List<SortCriteria>)context["SortCriterias"].Value).Last().Ascending = true;

        }
    }
}
