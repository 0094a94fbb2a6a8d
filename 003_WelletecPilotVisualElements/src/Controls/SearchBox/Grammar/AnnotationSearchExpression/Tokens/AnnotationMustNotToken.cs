/*
 * Negation token for the annotation grammar. It records a MustNot occurrence in the shared token
 * context, then lets a plain phrase, an opening quote, a type token or an attribute token follow.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.AnnotationSearchExpression.Tokens
{
    public class AnnotationMustNotToken : MustNotToken
    {
        protected override void UpdateTokenContext(TokenContext context)
        {
            // The entry is stored under the key "TermOccur", pairing MustNot with
            // AnnotationWhitespaceToken. It is written before base.UpdateTokenContext runs, so the
            // base logic already sees it.
            context[nameof(TermOccur)] = new ContextItem(TermOccur.MustNot, typeof(AnnotationWhitespaceToken));
            base.UpdateTokenContext(context);
        }

        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(AnnotationSearchPhraseToken),
            typeof(AnnotationStartQuotedSearchPhraseToken),
            typeof(AnnotationTypeToken),
            typeof(AnnotationAttributeToken),
        };
	}
}
