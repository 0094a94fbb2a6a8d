/*
 * Body of an annotation quoted phrase. The only type listed to follow it is
 * AnnotationEndQuotedSearchPhraseToken, so no other token can come between the phrase and its end
 * quote.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.AnnotationSearchExpression.Tokens
{
	public class AnnotationQuotedSearchPhraseToken : QuotedSearchPhraseToken
	{
		protected override List<Type> ValidNextTypes { get; } = new List<Type>
		{
			typeof(AnnotationEndQuotedSearchPhraseToken),
		};
	}
}
