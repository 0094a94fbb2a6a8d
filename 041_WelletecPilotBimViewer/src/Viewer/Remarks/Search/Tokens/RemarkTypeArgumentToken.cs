/*
 * One remark type value after the type keyword. The argument end or a comma may follow it, and the
 * comma leads through type whitespace to another value, as in a list such as A, B.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Tools.Search;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search.Tokens
{
    internal class RemarkTypeArgumentToken : TypeArgumentToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(RemarkTypeArgumentEndToken),
            typeof(RemarkTypeComma),
        };
    }
}
