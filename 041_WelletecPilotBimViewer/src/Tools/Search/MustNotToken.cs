/*
 * Defines the keyword that excludes a term from search results. Its display and serialization
 * alias comes from SearchTokenAliases, and its hint comes from resources.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    public abstract class MustNotToken : KeywordToken
    {
        public override string Alias => SearchTokenAliases.MustNotAlias;
        public override string Hint => Properties.Resources.MustNotHint;
        public override string SerializationAlias => Alias;

        /// <summary>
        /// Stores TermOccur.MustNot under the "TermOccur" context key before the base class applies
        /// its own updates.
        /// </summary>
        protected override void UpdateTokenContext(TokenContext context)
        {
            context["TermOccur"] = new ContextItem(TermOccur.MustNot, new[] { typeof(WhitespaceToken) });
            base.UpdateTokenContext(context);
        }
    }
}
