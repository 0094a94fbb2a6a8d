/*
 * Separates OrgUnit values in a list; after it a non-terminal whitespace leads to the next
 * OrgUnitAttributeValueToken.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    internal class OrgUnitAttributeComma : AttributeCommaBase
    {
        protected override List<Type> ValidNextTypes => new List<Type> { typeof(OrgUnitAttributeValueListWhitespaceToken) };
    }
}
