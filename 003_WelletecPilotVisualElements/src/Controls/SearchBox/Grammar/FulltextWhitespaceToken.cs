/*
 * Full-text whitespace token that may be followed by more whitespace or by a FullTextToken.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar
{
    public class FulltextWhitespaceToken:WhitespaceToken
    {
        /// <summary>
        /// Expression-bodied, so each read builds a new list.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type>() { typeof(FulltextWhitespaceToken), typeof(FullTextToken)};
        

    }
}
