/*
 * Non-terminal whitespace after a deleted-by comma; the next DeletedByArgumentToken is its single
 * allowed successor.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class DeletedByListWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<System.Type> ValidNextTypes { get; } =
            new List<System.Type> { typeof(DeletedByArgumentToken) };
    }
}
