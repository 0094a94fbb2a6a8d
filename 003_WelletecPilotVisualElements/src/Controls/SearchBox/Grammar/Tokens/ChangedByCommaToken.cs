/*
 * Comma separator inside a changed-by argument list. The only token allowed after it is
 * ChangedByListWhitespaceToken, which in turn leads to the next ChangedByArgumentToken.
 */
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class ChangedByCommaToken : CommaToken
    {
        public override string Hint => Resources.ChangedByCommaTokenHint;

        protected override List<System.Type> ValidNextTypes =>
            new List<System.Type> { typeof(ChangedByListWhitespaceToken) };
    }
}
