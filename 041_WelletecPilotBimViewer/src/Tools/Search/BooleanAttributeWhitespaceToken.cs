/*
 * Space after a yes/no attribute name, offering exactly three continuations: yes, no, or the "is
 * set" check, each of which then allows only the argument's closing token.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    internal class BooleanAttributeWhitespaceToken : AttributeWhitespaceTokenBase
    {
        public override string Alias => SearchTokenAliases.AttributeWhitespaceAlias;

        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(BooleanAttributeValueYesToken),
            typeof(BooleanAttributeValueNoToken),
            typeof(BooleanAttributeIsSetToken)
        };
    }
}
