/*
 * Grammar of the task search in the tasks view: NextTaskWhitespaceToken lists every term that may
 * follow, and the phrase tokens lead from an opening quote to a quoted phrase and from a plain
 * phrase back to whitespace.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    /// <summary>
    /// The whitespace between the terms of the task search of the tasks view: the task filters,
    /// type, state, attributes and sorting.
    /// </summary>
    public class NextTaskWhitespaceToken : LocalizedWhitespaceTokenBase
    {
        /// <summary>
        /// Mixes shared task tokens (initiator, executor, kind and the date keywords) with the
        /// NextTask versions of type, state, sorting, own tasks, attributes and phrases; a new list
        /// is made on each read.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(NextTaskWhitespaceToken),
            typeof(NextTaskStartQuotedSearchPhraseToken),
            typeof(TaskInitiatorToken),
            typeof(TaskExecutorToken),
            typeof(TaskKindToken),
            typeof(TaskIssuedKeywordToken),
            typeof(TaskStartedKeywordToken),
            typeof(TaskCompletedKeywordToken),
            typeof(TaskDeadlineKeywordToken),
            typeof(NextTaskTypeToken),
            typeof(NextTaskStateToken),
            typeof(NextTaskSortByToken),
            typeof(NextTaskMySearchToken),
            typeof(NextTaskAttributeToken),
            typeof(NextTaskSearchPhraseToken)
        };
    }

    public class NextTaskStartQuotedSearchPhraseToken : StartQuotedSearchPhraseToken
    {
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(NextTaskQuotedSearchPhraseToken) };
    }

    public class NextTaskSearchPhraseToken : SearchPhraseToken
    {
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(NextTaskWhitespaceToken) };
    }
}
