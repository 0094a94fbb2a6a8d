/*
 * Defines the yes/no attribute grammar. The name token leads to BooleanAttributeWhitespaceToken,
 * which accepts a yes, no or is-set token, and yes and no are each followed only by
 * AttributeArgumentEndToken. Yes and no show resource strings as alias and hint but serialize
 * through fixed SearchTokenAliases values, so displayed text and stored text can differ.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public class BooleanAttributeNameToken : AttributeNameTokenBase
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type> { typeof(BooleanAttributeWhitespaceToken) };

        /// <summary>
        /// Stores this name token in the context under its own class name, paired with
        /// AttributeArgumentEndToken. This write happens before the base update, unlike the date
        /// and integer name tokens, which write after base.
        /// </summary>
        protected override void UpdateTokenContext(TokenContext context)
        {
            context[nameof(BooleanAttributeNameToken)] = new ContextItem(this, typeof(AttributeArgumentEndToken));
            base.UpdateTokenContext(context);
        }
    }

    public class BooleanAttributeWhitespaceToken : AttributeWhitespaceTokenBase
    {
        public override string Alias => SearchTokenAliases.AttributeWhitespaceAlias;

        protected override List<Type> ValidNextTypes { get; } = new List<Type> 
        { 
            typeof(BooleanAttributeValueYesToken), 
            typeof(BooleanAttributeValueNoToken), 
            typeof(BooleanAttributeIsSetToken) 
        };
    }

    public class BooleanAttributeValueYesToken : KeywordToken
    {
        /// <summary>
        /// Alias and hint are the same resource text, so the suggestion shows exactly what is
        /// typed.
        /// </summary>
        public override string Alias => Welletec.Pilot.VisualElements.Properties.Resources.YesString;

        public override string Hint => Welletec.Pilot.VisualElements.Properties.Resources.YesString;

        public override string SerializationAlias => SearchTokenAliases.YesTokenAlias;

        protected override List<Type> ValidNextTypes { get; } = new List<Type> { typeof(AttributeArgumentEndToken) };
    }

    public class BooleanAttributeValueNoToken : KeywordToken
    {
        public override string Alias => Welletec.Pilot.VisualElements.Properties.Resources.NoString;

        public override string Hint => Welletec.Pilot.VisualElements.Properties.Resources.NoString;

        public override string SerializationAlias => SearchTokenAliases.NoTokenAlias;

        protected override List<Type> ValidNextTypes { get; } = new List<Type> { typeof(AttributeArgumentEndToken) };
    }
}
