/*
 * Annotation type keyword token. Its single listed follower, AnnotationTypeWhitespaceToken, is the
 * same one the type comma uses before each argument.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.AnnotationSearchExpression.Tokens
{
    public class AnnotationTypeToken : TypeToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof (AnnotationTypeWhitespaceToken),
        };
    }
}
