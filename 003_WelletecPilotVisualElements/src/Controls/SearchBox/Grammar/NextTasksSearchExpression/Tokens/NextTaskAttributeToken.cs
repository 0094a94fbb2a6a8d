using System;
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    /// <summary>
    /// "→attribute NAME: VALUE;" in the task search (an element book link's search writes it);
    /// after the value the task search goes on.
    /// </summary>
    public class NextTaskAttributeToken : AttributeToken
    {
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(NextTaskAttributeNameWhitespaceToken) };
    }

    public class NextTaskAttributeNameWhitespaceToken : AttributeNameWhitespaceToken
    {
        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            context[nameof(AttributeArgumentEndToken)] = new ContextItem(typeof(NextTaskWhitespaceToken), typeof(AttributeArgumentEndToken));
        }
    }
}
