/*
 * Turns a numeric unit code into the unit text shown on properties.
 */
namespace Welletec.Pilot.Bim.DataProvider
{
    public interface IIfcAttributeFormatter
    {
        string GetUnitString(short value);
    }
}
