using System;
using System.Collections.Generic;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;
using Welletec.Pilot.Theme.Controls.SearchBox.PresetItems;
using Welletec.Pilot.VisualElements.Controls.SearchBox.Grammar.Tokens;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    internal class OrgUnitAttributeWhitespaceToken : AttributeWhitespaceTokenBase
    {
        /// <summary>
        /// Me, a listed unit or is-set may start the value, but only the first two can be followed
        /// by a comma.
        /// </summary>
        protected override List<Type> ValidNextTypes { get; } = new List<Type>
        {
            typeof(OrgUnitMeArgumentToken),
            typeof(OrgUnitAttributeValueToken),
            typeof(OrgUnitAttributeIsSetToken)
        };
    }
}
