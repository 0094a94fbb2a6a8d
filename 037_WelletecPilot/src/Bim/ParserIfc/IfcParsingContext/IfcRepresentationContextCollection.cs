/*
 * Stores IFC representation contexts keyed by entity label, so the indexer can find a context by
 * its label.
 */
using System.Collections.ObjectModel;
using Xbim.Ifc4.Interfaces;

namespace Welletec.Pilot.Bim.ParserIfc.IfcParsingContext
{
    public class IfcRepresentationContextCollection : KeyedCollection<int, IIfcRepresentationContext>
    {
        protected override int GetKeyForItem(IIfcRepresentationContext item)
        {
            // KeyedCollection requires unique keys, so adding a second context with the same label
            // throws.
            return item.EntityLabel;
        }
    }
}
