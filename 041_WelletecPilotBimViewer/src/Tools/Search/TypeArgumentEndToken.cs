/*
 * Closing token of a type argument, with a resource hint. It allows only whitespace next, and the
 * getter builds a new list on every access.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.BimViewer.Viewer.CollisionsDetector.JournalDetails.IssuesSearch;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    abstract class TypeArgumentEndToken : EndToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(WhitespaceToken)
        };

        public override string Hint => Properties.Resources.TypeArgumentEndTokenHint;
    }
}
