/*
 * Date keyword for task deadlines. The localized Alias and Hint are for display, while
 * serialization uses the fixed alias from SearchTokenAliases. The date argument handling and its
 * ending in TaskWhitespaceToken come from TaskDateKeywordBaseToken.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.Common;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskDeadlineKeywordToken : TaskDateKeywordBaseToken
    {
        public override string Alias => LocalizationResources.TaskDeadlineTokenAlias;
        public override string Hint => LocalizationResources.TaskDeadlineAliasHint;

        public override string SerializationAlias => SearchTokenAliases.TaskDeadlineTokenAlias;
    }
}
