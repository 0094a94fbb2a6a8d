using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.NextTasksSearchExpression.Tokens
{
    /// <summary>
    /// "my;" - only the tasks in which the current person takes part (through one of their
    /// positions).
    /// </summary>
    public class NextTaskMySearchToken : KeywordToken
    {
        public override string Alias => Resources.AllMyTokenAlias;

        public override string Hint => Resources.AllMyAliasHint;

        public override string SerializationAlias => SearchTokenAliases.AllMyTokenAlias;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(NextTaskWhitespaceToken) };
    }
}
