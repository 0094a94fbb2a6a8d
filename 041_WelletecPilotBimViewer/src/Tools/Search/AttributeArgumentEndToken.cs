/*
 * Closes an attribute argument and takes the next allowed token from the shared token context
 * rather than from a fixed list.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Viewer.CollisionsDetector.JournalDetails.IssuesSearch;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    internal class AttributeArgumentEndToken : EndToken
    {
        protected override List<Type> ValidNextTypes
        {
            get
            {
                // Uses the Type stored under the "AttributeArgumentEndToken" key; if that value is
                // not a Type, a plain WhitespaceToken is expected next.
                var validNextType = Context["AttributeArgumentEndToken"].Value as Type ?? typeof(WhitespaceToken);
                return new List<Type> { validNextType };
            }
        }

        public override string Hint => Resources.AttributeArgumentEndTokenHint;
    }
}
