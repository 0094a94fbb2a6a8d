/*
 * Exposes the static IfcAttributeFormatter.GetUnitString through an instance interface, so callers
 * can take it as a dependency.
 */
using Welletec.Pilot.Bim.DataProvider;
using Welletec.Pilot.BimViewer.Converters;

namespace Welletec.Pilot.BimViewer.Data.DataWrappers
{
    class IfcAttributeFormatterWrapper : IIfcAttributeFormatter
    {
        public string GetUnitString(short value)
        {
            return IfcAttributeFormatter.GetUnitString(value);
        }
    }
}
