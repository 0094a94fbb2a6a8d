/*
 * Defines the "is set" keyword, which closes an attribute argument without a value, with one empty
 * subclass per attribute kind so each attribute's whitespace token can list its own variant.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    internal abstract class AttributeIsSetToken : KeywordToken
    {
        /// <summary>
        /// Only the closing AttributeArgumentEndToken may follow "is set"; the list is built once
        /// per instance.
        /// </summary>
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
            {typeof(AttributeArgumentEndToken)};

        public override string Alias => Resources.IsSetAlias;

        public override string Hint => Resources.IsSetHint;

        /// <summary>
        /// Alias and Hint come from resources, while serialization uses the fixed
        /// SearchTokenAliases value.
        /// </summary>
        public override string SerializationAlias => SearchTokenAliases.SetTokenAlias;
    }

    internal class StringAttributeIsSetToken : AttributeIsSetToken
    {
    }

    internal class ElementBookAttributeIsSetToken : AttributeIsSetToken
    {
    }

    internal class UserStateAttributeIsSetToken : AttributeIsSetToken
    {
    }

    internal class DateTimeAttributeIsSetToken : AttributeIsSetToken
    {
    }

    internal class IntegerNumberAttributeIsSetToken : AttributeIsSetToken
    {
    }

    internal class FloatNumberAttributeIsSetToken : AttributeIsSetToken
    {
    }

    internal class OrgUnitAttributeIsSetToken : AttributeIsSetToken
    {
    }

    internal class BooleanAttributeIsSetToken : AttributeIsSetToken
    {
    }
}
