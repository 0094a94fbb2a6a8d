/*
 * Entry point for parsing a task search string: every Parse call builds a new SearchExpression
 * whose first token is a fresh NextTaskWhitespaceToken, passing the text and context straight
 * through; the factory keeps no state.
 */
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression
{
    /// <summary>
    /// The task search: parsing starts from the task whitespace.
    /// </summary>
    public class NextTasksSearchExpressionFactory : ISearchExpressionFactory
    {
        public ISearchExpression Parse(string expressionString, ISearchExpressionContext context)
        {
            return new SearchExpression.SearchExpression(new NextTaskWhitespaceToken(), expressionString, context);
        }
    }
}
