/*
 * General separator and start token of the remark search grammar. More whitespace, a negation, a
 * plain or quoted phrase, or a type, state or attribute keyword may follow it; the list is rebuilt
 * on each read.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Tools.Search;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search.Tokens
{
    internal class RemarkWhitespaceToken : WhitespaceToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(RemarkWhitespaceToken),
            typeof(RemarkMustNotToken),
            typeof(RemarkSearchPhraseToken),
            typeof(RemarkStartQuotedSearchPhraseToken),
            typeof(RemarkTypeToken),
            typeof(RemarkStateToken),
            typeof(RemarkAttributeToken),
        };
    }
}
