/*
 * Closes a deleted-by argument using the shared end alias from EndToken. The localized hint
 * explains it, and only a plain WhitespaceToken is accepted afterward.
 */
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class DeletedByEndArgumentToken : EndToken
    {
        public override string Hint => Resources.DeletedByArgumentEndTokenHint;

        protected override List<System.Type> ValidNextTypes =>
            new List<System.Type> { typeof(WhitespaceToken) };

    }
}
