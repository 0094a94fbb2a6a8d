/*
 * Non-terminal whitespace after the file-type keyword; a FileTypeArgumentToken must come next.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class FileTypeWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<System.Type> ValidNextTypes { get; } =
            new List<System.Type> { typeof(FileTypeArgumentToken) };
    }
}
