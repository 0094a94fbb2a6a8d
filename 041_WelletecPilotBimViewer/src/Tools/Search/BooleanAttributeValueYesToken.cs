/*
 * The "yes" value of a yes/no attribute: shown and hinted with the same localized word, saved with
 * a fixed alias, and followed only by the argument's closing token.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    public class BooleanAttributeValueYesToken : KeywordToken
    {
        public override string Alias => Resources.YesString;

        public override string Hint => Resources.YesString;

        public override string SerializationAlias => SearchTokenAliases.YesTokenAlias;

        protected override List<Type> ValidNextTypes { get; } = new List<Type>
            {typeof(AttributeArgumentEndToken)};
    }
}
