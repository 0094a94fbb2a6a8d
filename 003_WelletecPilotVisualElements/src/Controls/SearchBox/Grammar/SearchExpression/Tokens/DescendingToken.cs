/*
 * Marks the most recent sort criterion as descending when this keyword is parsed, by turning off
 * Ascending on the last entry of the shared "SortCriterias" list in the token context.
 */
namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens
{
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using Properties;
    using Theme.Controls.SearchBox.Grammar;

    public class DescendingToken : KeywordToken
    {
        public override string Alias => SearchTokenAliases.DescendingTokenAlias;

        public override string Hint => Resources.DescendingTokenHint;

        public override string SerializationAlias => SearchTokenAliases.DescendingTokenAlias;

        /// <summary>
        /// After this keyword, only the end of the sort-by clause or a comma starting another
        /// criterion may follow.
        /// </summary>
        protected override List<System.Type> ValidNextTypes => new List<System.Type>
        {
            typeof(SortByEndToken),
            typeof(SortByCommaToken),
        };

        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            var sortCriterias = (List<SortCriteria>)context["SortCriterias"].Value;
            // Last() throws on an empty list, so a criterion must already have been added to the
            // context before this token.
            var lastCriteria = sortCriterias.Last();
            lastCriteria.Ascending = false;
        }
    }
}
