/*
 * Whitespace inside an annotation type clause, used after the type keyword and after each comma.
 * Only AnnotationTypeArgumentToken may come next.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.AnnotationSearchExpression.Tokens
{
    public class AnnotationTypeWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof (AnnotationTypeArgumentToken),
        };
    }
}
