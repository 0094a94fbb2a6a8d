/*
 * Holds IFC representation contexts looked up by their entity label; adding two contexts with the
 * same label throws.
 */
using System.Collections.ObjectModel;
using Xbim.Ifc4.Interfaces;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcParsingContext
{
    public class IfcRepresentationContextCollection : KeyedCollection<int, IIfcRepresentationContext>
    {
        protected override int GetKeyForItem(IIfcRepresentationContext item)
        {
            return item.EntityLabel;
        }
    }
}
