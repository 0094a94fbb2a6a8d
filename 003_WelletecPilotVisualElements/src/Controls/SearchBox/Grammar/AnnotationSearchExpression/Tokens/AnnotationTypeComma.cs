/*
 * Comma between annotation type arguments. It is followed only by AnnotationTypeWhitespaceToken,
 * which in turn leads back to AnnotationTypeArgumentToken.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.AnnotationSearchExpression.Tokens
{
    public class AnnotationTypeComma : TypeComma
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof (AnnotationTypeWhitespaceToken), 
        };
    }
}
