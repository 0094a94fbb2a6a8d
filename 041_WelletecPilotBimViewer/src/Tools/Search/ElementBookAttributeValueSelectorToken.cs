/*
 * Command token offered after an ElementBook attribute's whitespace, shown with the localized
 * Select label.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.Theme.Controls.SearchBox.Grammar;

namespace Welletec.Pilot.BimViewer.Tools.Search
{
    internal class ElementBookAttributeValueSelectorToken : CommandTokenBase
    {
        protected override List<Type> ValidNextTypes { get; }

        public override string Alias => Resources.Select;
    }
}
