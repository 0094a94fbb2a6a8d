using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.SearchExpression.Tokens
{
    /// <summary>
    /// "→state Alive" - the object state (alive, frozen, in the recycle bin) to search among; one
    /// value, written by the state's name in the saved form.
    /// </summary>
    public class StateToken : KeywordToken
    {
        public override string Alias => Resources.StateTokenAlias;

        public override string Hint => Resources.StateTokenAliasHint;

        public override string SerializationAlias => SearchTokenAliases.StateTokenAlias;

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(StateWhitespaceToken) };
    }

    public class StateWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(StateArgumentToken) };
    }

    /// <summary>
    /// A state is picked from the states the context offers.
    /// </summary>
    public class StateArgumentToken : ArgumentToken
    {
        public override bool AllowCustomValues => false;

        public override string InvalidValueMessage => string.Format(Resources.StateArgumentTokenError, Value);

        protected override List<Type> ValidNextTypes => new List<Type> { typeof(WhitespaceToken) };
    }
}
