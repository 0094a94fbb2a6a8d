/*
 * Ends an annotation type argument list. AnnotationWhitespaceToken is its sole follower, the same
 * follower used after an annotation closing quote.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.AnnotationSearchExpression.Tokens
{
    public class AnnotationTypeArgumentEndToken : TypeArgumentEndToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof (AnnotationWhitespaceToken), 
        };
    }
}
