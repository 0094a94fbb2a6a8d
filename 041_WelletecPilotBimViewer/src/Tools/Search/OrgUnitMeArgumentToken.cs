/*
 * Inherits every OrgUnitAttributeValueToken rule, including comma continuation, unchanged.
 */
namespace Welletec.Pilot.BimViewer.Tools.Search
{
    internal class OrgUnitMeArgumentToken : OrgUnitAttributeValueToken
    {
    }
}
