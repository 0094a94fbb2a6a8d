/*
 * Comma in a document filtration state list. It inherits DocumentStateComma from the general
 * search grammar and lists only DocumentFiltrationStateWhitespaceToken as its follower.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.DocumentFiltrationSearchExpression.Tokens
{
    public class DocumentFiltrationStateComma : DocumentStateComma
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(DocumentFiltrationStateWhitespaceToken)
        };

    }
}
