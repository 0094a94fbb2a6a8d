/*
 * Whitespace after the state keyword, marked non-terminal; only the state argument token may
 * follow it.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Tools.Search;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search.Tokens
{
    internal class RemarkStateWhitespaceToken : WhitespaceToken
    {
        public override bool IsTerminal => false;

        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(RemarkStateArgumentToken),
        };
    }
}
