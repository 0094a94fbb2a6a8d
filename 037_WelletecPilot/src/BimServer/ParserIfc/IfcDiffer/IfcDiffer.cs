/*
 * Declares an equality test between two Xbim persistent entities.
 */
using Xbim.Common;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcDiffer
{
    public interface IfcDiffer
    {
        bool AreEqual(IPersistEntity first, IPersistEntity second);
    }
}
