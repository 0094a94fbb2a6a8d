/*
 * Comma separator in a deleted-by argument list. After it only DeletedByListWhitespaceToken may
 * follow, and that token leads to the next DeletedByArgumentToken.
 */
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class DeletedByCommaToken : CommaToken
    {
        public override string Hint => Resources.DeletedByCommaTokenHint;

        protected override List<System.Type> ValidNextTypes =>
            new List<System.Type> { typeof(DeletedByListWhitespaceToken) };
    }
}
