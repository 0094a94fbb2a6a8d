/*
 * Whitespace inside a type filter. It is not a terminal token, and the only token allowed after it
 * is a TypeArgumentToken.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    abstract class TypeWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(TypeArgumentToken)
        };
    }
}
