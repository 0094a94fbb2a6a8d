/*
 * Negation marker that displays and serializes as the must-not alias. It records a MustNot
 * occurrence in the token context and accepts the same successors as plain whitespace.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class MustNotToken : KeywordToken
    {
        public override string Alias => SearchTokenAliases.MustNotAlias;

        public override string Hint => Resources.MustNotHint;

        public override string SerializationAlias => Alias;

        protected override void UpdateTokenContext(TokenContext context)
        {
            // Written before base.UpdateTokenContext, so the entry is already present while the
            // base update runs; the item is tagged with WhitespaceToken.
            context["TermOccur"] = new ContextItem(TermOccur.MustNot, typeof(WhitespaceToken));

            base.UpdateTokenContext(context);
        }

        /// <summary>
        /// Reuses WhitespaceToken.SharedValidNextTypes, so the tokens accepted after this marker
        /// match those accepted after plain whitespace.
        /// </summary>
        protected override List<System.Type> ValidNextTypes { get; } = WhitespaceToken.SharedValidNextTypes;
    }
}
