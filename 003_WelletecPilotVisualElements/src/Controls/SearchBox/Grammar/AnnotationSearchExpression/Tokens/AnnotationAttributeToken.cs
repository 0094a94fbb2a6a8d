/*
 * Attribute token for the annotation grammar. It reuses AttributeToken and changes only its
 * follower list, which holds AnnotationAttributeNameWhitespaceToken alone.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.AnnotationSearchExpression.Tokens
{
    public class AnnotationAttributeToken : AttributeToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(AnnotationAttributeNameWhitespaceToken),
        };
    }
}
