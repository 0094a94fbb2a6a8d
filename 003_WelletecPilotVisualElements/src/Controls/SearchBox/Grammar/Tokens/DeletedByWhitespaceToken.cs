/*
 * Whitespace after the deleted-by keyword. It lists itself as a successor, so repeated spaces are
 * accepted, before DeletedByMeArgumentToken or DeletedByArgumentToken.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class DeletedByWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<System.Type> ValidNextTypes =>
            new List<System.Type>
            {
                typeof(DeletedByWhitespaceToken),
                typeof(DeletedByMeArgumentToken),
                typeof(DeletedByArgumentToken)
            };
    }
}
