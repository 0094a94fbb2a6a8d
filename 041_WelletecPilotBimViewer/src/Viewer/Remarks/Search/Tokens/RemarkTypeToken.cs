/*
 * Type keyword token in remark search. Only type whitespace may follow it, and it is refused once
 * the expression already contains a type token, so at most one type keyword appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimViewer.Tools.Search;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search.Tokens
{
    internal class RemarkTypeToken : TypeToken
    {
        public override bool IsValidAsNext(IList<IToken> expressionTokens)
        {
            return !expressionTokens.Any(x => x is RemarkTypeToken);
        }
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(RemarkTypeWhitespaceToken),
        };
    }
}
