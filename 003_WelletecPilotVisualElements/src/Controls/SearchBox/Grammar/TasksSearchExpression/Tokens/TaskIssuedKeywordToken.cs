/*
 * Date keyword for the issue date of a task. The localized Alias and Hint are for display, while
 * serialization uses the fixed alias from SearchTokenAliases. Handling of the date argument comes
 * from TaskDateKeywordBaseToken.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.Common;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskIssuedKeywordToken : TaskDateKeywordBaseToken
    {
        public override string Alias => LocalizationResources.TaskIssuedTokenAlias;
        public override string Hint => LocalizationResources.TaskIssuedAliasHint;

        public override string SerializationAlias => SearchTokenAliases.TaskIssuedTokenAlias;
    }
}
