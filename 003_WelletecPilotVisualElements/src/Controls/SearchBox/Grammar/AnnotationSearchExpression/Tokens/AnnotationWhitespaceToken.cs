/*
 * Grammar of the annotation search: AnnotationWhitespaceToken stands between terms and lists what
 * may follow, and a free search phrase must be followed by whitespace again.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.AnnotationSearchExpression.Tokens
{
    /// <summary>
    /// The whitespace between the terms of the annotation search; the expression starts with it.
    /// </summary>
    public class AnnotationWhitespaceToken : LocalizedWhitespaceTokenBase
    {
        /// <summary>
        /// A new list on each read. A term may be a negation, a quoted phrase, a type, an
        /// attribute, a context or a plain phrase, and whitespace may repeat.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(AnnotationWhitespaceToken),
            typeof(AnnotationMustNotToken),
            typeof(AnnotationStartQuotedSearchPhraseToken),
            typeof(AnnotationTypeToken),
            typeof(AnnotationAttributeToken),
            typeof(AnnotationSearchContextToken),
            typeof(AnnotationSearchPhraseToken)
        };
    }

    public class AnnotationSearchPhraseToken : SearchPhraseToken
    {
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(AnnotationWhitespaceToken) };
    }

    public class AnnotationAttributeNameWhitespaceToken : AttributeNameWhitespaceToken
    {
    }
}
