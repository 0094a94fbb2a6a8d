/*
 * Grammar of the document filter. Its whitespace offers a negation, no filtration or a state term.
 * The state tokens reuse the shared user-state tokens but override their next types, so the chain
 * of keyword, whitespace, state, then comma or end leads back to the filter's whitespace instead
 * of the general search whitespace.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.DocumentFiltrationSearchExpression.Tokens
{
    /// <summary>
    /// The whitespace between the terms of the document filter, which filters by state only.
    /// </summary>
    public class DocumentFiltrationWhitespaceToken : LocalizedWhitespaceTokenBase
    {
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(DocumentFiltrationWhitespaceToken),
            typeof(DocumentFiltrationMustNotToken),
            typeof(DocumentNoFiltrationToken),
            typeof(DocumentFiltrationStateToken)
        };
    }

    public class DocumentFiltrationStateToken : DocumentStateToken
    {
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(DocumentFiltrationStateWhitespaceToken) };
    }

    public class DocumentFiltrationStateWhitespaceToken : DocumentStateWhitespaceToken
    {
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(DocumentFiltrationStateArgumentToken) };
    }

    public class DocumentFiltrationStateArgumentToken : DocumentStateArgumentToken
    {
        /// <summary>
        /// After a state comes either a comma for another state or the end token.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(DocumentFiltrationStateComma),
            typeof(DocumentFiltrationStateEndToken)
        };
    }

    public class DocumentFiltrationStateEndToken : DocumentStateEndToken
    {
        /// <summary>
        /// Returning here keeps the rest of the expression inside the filter grammar.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(DocumentFiltrationWhitespaceToken) };
    }
}
