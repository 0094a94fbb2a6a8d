/*
 * Closes an attribute argument. The token allowed next is read from the shared context entry keyed
 * by this class's name, and WhitespaceToken is used when that entry's Value is not a Type.
 */
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class AttributeArgumentEndToken : EndToken
    {
        protected override List<Type> ValidNextTypes
        {
            get
            {
                var type = Context[nameof(AttributeArgumentEndToken)].Value as Type ?? typeof(WhitespaceToken);
                return new List<Type> { type };
            }
        }

        public override string Hint => Welletec.Pilot.VisualElements.Properties.Resources.AttributeArgumentEndTokenHint;
    }
}
