/*
 * Value of a file-type filter. Only a plain WhitespaceToken may follow it, so there is no comma
 * list as in the deleted-by arguments.
 */
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class FileTypeArgumentToken : ArgumentToken
    {
        protected override List<System.Type> ValidNextTypes =>
            new List<System.Type> { typeof(WhitespaceToken) };
    }
}
