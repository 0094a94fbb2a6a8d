/*
 * Closes a changed-by argument and takes the shared end alias from EndToken. Only a plain
 * WhitespaceToken may follow it; its hint comes from the localized resources.
 */
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class ChangedByEndArgumentToken : EndToken
    {
        public override string Hint => Resources.ChangedByArgumentEndTokenHint;

        protected override List<System.Type> ValidNextTypes =>
            new List<System.Type> { typeof(WhitespaceToken) };

    }
}
