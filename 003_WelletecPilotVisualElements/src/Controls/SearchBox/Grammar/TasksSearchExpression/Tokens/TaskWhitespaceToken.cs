/*
 * Start and separator of the task search grammar: after this whitespace a task term may begin,
 * whether a quoted or plain phrase, or one of the initiator, executor, kind, state and date
 * keywords.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    /// <summary>
    /// The whitespace between the terms of the task search; the expression starts with it.
    /// </summary>
    public class TaskWhitespaceToken : LocalizedWhitespaceTokenBase
    {
        /// <summary>
        /// Listing itself lets runs of spaces be absorbed one token at a time.
        /// </summary>
        protected override List<Type> ValidNextTypes => new List<Type>
        {
            typeof(TaskWhitespaceToken),
            typeof(TaskStartQuotedSearchPhraseToken),
            typeof(TaskInitiatorToken),
            typeof(TaskExecutorToken),
            typeof(TaskKindToken),
            typeof(TaskStateToken),
            typeof(TaskIssuedKeywordToken),
            typeof(TaskStartedKeywordToken),
            typeof(TaskCompletedKeywordToken),
            typeof(TaskDeadlineKeywordToken),
            typeof(TaskSearchPhraseToken)
        };
    }
}
