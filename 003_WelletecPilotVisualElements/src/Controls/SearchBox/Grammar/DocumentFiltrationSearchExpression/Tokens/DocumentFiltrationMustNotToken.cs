/*
 * Negation token for the document filtration grammar. It marks MustNot in the token context and
 * allows only DocumentFiltrationStateToken to follow.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.DocumentFiltrationSearchExpression.Tokens
{
	public class DocumentFiltrationMustNotToken : MustNotToken
	{
		protected override void UpdateTokenContext(TokenContext context)
		{
			// This is set before base.UpdateTokenContext, so the base sees MustNot paired with
			// DocumentFiltrationWhitespaceToken under the "TermOccur" key.
			context[nameof(TermOccur)] = new ContextItem(TermOccur.MustNot, typeof(DocumentFiltrationWhitespaceToken));
			base.UpdateTokenContext(context);
		}
		
		protected override List<Type> ValidNextTypes { get; } = new List<Type>
		{
			typeof(DocumentFiltrationStateToken),
		};
	}
}
