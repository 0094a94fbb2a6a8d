/*
 * Search-grammar whitespace token that only a SearchModeArgumentToken may follow; the list of
 * allowed types is rebuilt on each read.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Controls.Search.Tokens
{
    public class SearchModeWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>() { typeof(SearchModeArgumentToken) };
    }
}
