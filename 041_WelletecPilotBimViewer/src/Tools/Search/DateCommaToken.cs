/*
 * Separates date values within one date argument; after it a fresh DateWhitespaceToken begins the
 * next value with range entry allowed again.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    /// <summary>
    /// Token for date attribute value range.
    /// </summary>
    internal class DateCommaToken : CommaToken
    {
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(DateWhitespaceToken),
        };
        
        public override string Hint => Resources.DateTokenCommaHint;

        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            // Written after the base update, this true flag overrides a false left by a preceding
            // > or < operator.
            context[RangeToken.AllowRangeKey] = new ContextItem(true, typeof(DateRangeToken));
        }
    }
}
