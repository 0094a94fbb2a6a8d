/*
 * Annotation type argument token. A comma leads through whitespace to another argument, while
 * AnnotationTypeArgumentEndToken finishes the list, so arguments repeat as argument, comma,
 * whitespace, argument.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.AnnotationSearchExpression.Tokens
{
    public class AnnotationTypeArgumentToken : TypeArgumentToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof (AnnotationTypeArgumentEndToken), 
            typeof (AnnotationTypeComma), 
        };
    }
}
