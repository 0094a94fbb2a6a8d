/*
 * Closes a date argument; the next allowed token comes from the token context, and closing allows
 * range entry again for later tokens.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Viewer.CollisionsDetector.JournalDetails.IssuesSearch;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    internal class DateArgumentEndToken : EndToken
    {
        protected override List<Type> ValidNextTypes
        {
            get
            {
                // Same lookup as AttributeArgumentEndToken: a Type stored under
                // "AttributeArgumentEndToken", otherwise WhitespaceToken.
                var validNextType = Context["AttributeArgumentEndToken"].Value as Type ?? typeof(WhitespaceToken);
                return new List<Type> { validNextType };
            }
        }

        public override string Hint => Resources.DateArgumentEndTokenHint;

        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            // Written after the base update, this true flag, tagged with DateRangeToken, overrides
            // the false that the > and < operators store.
            context[RangeToken.AllowRangeKey] = new ContextItem(true, typeof(DateRangeToken));
        }
    }
}
