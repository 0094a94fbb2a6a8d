/*
 * Names an OrgUnit attribute; it is always followed by OrgUnitAttributeWhitespaceToken, which
 * offers OrgUnitMeArgumentToken, a listed value, or the "is set" check.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    internal class OrgUnitAttributeNameToken : AttributeNameTokenBase
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(OrgUnitAttributeWhitespaceToken),
        };
    }
}
