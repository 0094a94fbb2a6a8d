/*
 * State keyword token for remark search, shown under a localized alias and serialized under a
 * fixed alias. State whitespace must follow it, and IsValidAsNext refuses it once any state token
 * is present, so an expression holds at most one state keyword.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search.Tokens
{
    internal class RemarkStateToken : KeywordToken
    {
        public override string Alias => Resources.IssueStateTokenAlias;
        public override string Hint => string.Empty;
        public override string SerializationAlias => "→attribute Состояние:";

        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(RemarkStateWhitespaceToken),
        };

        public override bool IsValidAsNext(IList<IToken> expressionTokens)
        {
            return !expressionTokens.Any(x => x is RemarkStateToken);
        }
    }
}
