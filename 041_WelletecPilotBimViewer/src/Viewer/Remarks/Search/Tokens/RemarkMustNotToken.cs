/*
 * Negation token for remark search. It records TermOccur.MustNot in the token context, scoped to
 * RemarkWhitespaceToken, and then lets the base update the context. A phrase, quoted phrase, type
 * or attribute token may follow it. It is refused as the next token once both a type token and a
 * state token are already present.
 */
using Welletec.Pilot.BimViewer.Tools.Search;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search.Tokens
{
    internal class RemarkMustNotToken : MustNotToken
    {
        protected override void UpdateTokenContext(TokenContext context)
        {
            context["TermOccur"] = new ContextItem(TermOccur.MustNot, new[] { typeof(RemarkWhitespaceToken) });
            base.UpdateTokenContext(context);
        }

        public override bool IsValidAsNext(IList<IToken> expressionTokens)
        {
            // For example, tokens holding a type and a state refuse a further negation, while a
            // type alone, or no type at all, allows it.
            if (expressionTokens.Any(x => x is RemarkTypeToken))
            {
                return !expressionTokens.Any(x => x is RemarkStateToken);
            }
            return true;
        }

        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(RemarkSearchPhraseToken),
            typeof(RemarkQuotedSearchPhraseToken),
            typeof(RemarkTypeToken),
            typeof(RemarkAttributeToken),
        };
    }
}
