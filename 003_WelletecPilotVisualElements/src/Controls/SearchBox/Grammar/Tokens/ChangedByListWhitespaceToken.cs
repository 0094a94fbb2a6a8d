/*
 * Non-terminal whitespace after a changed-by comma whose single allowed successor is the next
 * ChangedByArgumentToken.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class ChangedByListWhitespaceToken : NonTerminalWhitespaceToken
    {
        /// <summary>
        /// Initialized once per instance rather than rebuilt on each read, unlike the
        /// expression-bodied lists elsewhere.
        /// </summary>
        protected override List<System.Type> ValidNextTypes { get; } =
            new List<System.Type> { typeof(ChangedByArgumentToken) };
    }
}
