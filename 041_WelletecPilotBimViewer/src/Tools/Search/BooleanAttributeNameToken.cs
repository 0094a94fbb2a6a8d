/*
 * Names a yes/no attribute, leads into BooleanAttributeWhitespaceToken, and records itself in the
 * token context for later tokens.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    internal class BooleanAttributeNameToken : AttributeNameTokenBase
    {
        protected override void UpdateTokenContext(TokenContext context)
        {
            // Stored under its own key and tagged with AttributeArgumentEndToken, before the base
            // update runs.
            context["BooleanAttributeNameToken"] = new ContextItem(this, typeof(AttributeArgumentEndToken));
            base.UpdateTokenContext(context);
        }

        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(BooleanAttributeWhitespaceToken),
        };
    }
}
