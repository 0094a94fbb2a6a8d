/*
 * Non-terminal space after an OrgUnit list comma; it allows only another
 * OrgUnitAttributeValueToken, so a comma cannot end the list.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    internal class OrgUnitAttributeValueListWhitespaceToken : NonTerminalWhitespaceToken
    {
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(OrgUnitAttributeValueToken),
        };
    }
}
