/*
 * Closing quote of an annotation quoted phrase. Its follower list holds only
 * AnnotationWhitespaceToken, and the list is created once for each token instance.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.AnnotationSearchExpression.Tokens
{
	public class AnnotationEndQuotedSearchPhraseToken : EndQuotedSearchPhraseToken
	{
		protected override List<Type> ValidNextTypes { get; } = new List<Type>
		{
			typeof(AnnotationWhitespaceToken),
		};
	}
}
