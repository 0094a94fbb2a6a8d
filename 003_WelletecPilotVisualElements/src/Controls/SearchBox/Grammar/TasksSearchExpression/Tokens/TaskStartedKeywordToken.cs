/*
 * Date keyword for the start date of a task. The localized Alias and Hint are for display, while
 * serialization uses the fixed alias from SearchTokenAliases. The date argument ending comes from
 * TaskDateKeywordBaseToken.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.Common;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskStartedKeywordToken : TaskDateKeywordBaseToken
    {
        public override string Alias => LocalizationResources.TaskStartedTokenAlias;
        public override string Hint => LocalizationResources.TaskStartedAliasHint;

        public override string SerializationAlias => SearchTokenAliases.TaskStartedTokenAlias;
    }
}
