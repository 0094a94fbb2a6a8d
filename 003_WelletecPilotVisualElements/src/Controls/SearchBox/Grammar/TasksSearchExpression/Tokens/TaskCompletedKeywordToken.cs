/*
 * Date keyword for task completion. The localized Alias and Hint are shown to the user, while
 * serialization uses the fixed alias from SearchTokenAliases. Handling of the date argument comes
 * from TaskDateKeywordBaseToken.
 */
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.Common;
using LocalizationResources = Welletec.Pilot.VisualElements.Properties.Resources;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.TasksSearchExpression.Tokens
{
    public class TaskCompletedKeywordToken : TaskDateKeywordBaseToken
    {
        public override string Alias => LocalizationResources.TaskCompletedTokenAlias;
        public override string Hint => LocalizationResources.TaskCompletedAliasHint;

        /// <summary>
        /// The serialized form uses the SearchTokenAliases constant instead of the localized Alias.
        /// </summary>
        public override string SerializationAlias => SearchTokenAliases.TaskCompletedTokenAlias;
    }
}
