/*
 * Shared base for task date keywords. It reuses the general date keyword behaviour and changes
 * only where a date argument ends.
 */
using System;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public abstract class TaskDateKeywordBaseToken : DateKeywordBaseToken
    {
        protected override void UpdateTokenContext(TokenContext context)
        {
            base.UpdateTokenContext(context);
            // This runs after the base call, so it replaces any "DateArgumentEndToken" entry the
            // base set, and a date argument ends in TaskWhitespaceToken. The empty array is
            // ValidUpTo, the token types that do not reset this context, so none is listed.
            context["DateArgumentEndToken"] = new ContextItem(typeof(TaskWhitespaceToken), Array.Empty<Type>());
        }
    }
}
