/*
 * Opening quote of an annotation phrase. Its follower list holds only
 * AnnotationQuotedSearchPhraseToken, so the quote chain runs start, phrase, end.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.AnnotationSearchExpression.Tokens
{
	public class AnnotationStartQuotedSearchPhraseToken : StartQuotedSearchPhraseToken
	{
		protected override List<Type> ValidNextTypes { get; } = new List<Type>
		{
			typeof(AnnotationQuotedSearchPhraseToken),
		};
	}
}
