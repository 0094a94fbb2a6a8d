/*
 * Defines the keyword meaning an attribute has a value, subclassed once per attribute kind. The
 * abstract token supplies a resource alias and hint and a fixed serialization alias, and allows
 * only AttributeArgumentEndToken next.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Properties;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens
{
    public abstract class AttributeIsSetToken : KeywordToken
    {
        public override string Alias => Welletec.Pilot.VisualElements.Properties.Resources.IsSetAlias;

        public override string Hint => Welletec.Pilot.VisualElements.Properties.Resources.IsSetHint;

        public override string SerializationAlias => SearchTokenAliases.SetTokenAlias;

        protected override List<Type> ValidNextTypes { get; } = new List<Type> { typeof(AttributeArgumentEndToken) };
    }

    /// <summary>
    /// Empty subclasses exist as separate types so each attribute's whitespace token can list its
    /// own is-set token, as IntegerNumberAttributeWhitespaceToken does with
    /// IntegerNumberAttributeIsSetToken.
    /// </summary>
    public class UserStateAttributeIsSetToken : AttributeIsSetToken { }

    public class StringAttributeIsSetToken : AttributeIsSetToken { }

    public class DateTimeAttributeIsSetToken : AttributeIsSetToken { }

    public class IntegerNumberAttributeIsSetToken : AttributeIsSetToken { }

    public class FloatNumberAttributeIsSetToken : AttributeIsSetToken { }

    public class OrgUnitAttributeIsSetToken : AttributeIsSetToken { }

    public class ElementBookAttributeIsSetToken : AttributeIsSetToken { }

    public class BooleanAttributeIsSetToken : AttributeIsSetToken { }
}
