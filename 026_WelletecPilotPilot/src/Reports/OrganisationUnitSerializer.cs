/*
 * Converts ROrganisationUnit report values to and from their integer id, with -1 standing for null
 * in both directions, and looks units up through the shared report context.
 */
namespace Welletec.Pilot.Pilot.Reports
{
    using DevExpress.XtraReports.UI;

    internal class OrganisationUnitSerializer : IReportPartSerializer
    {
        public bool CanSerialize(object data)
        {
            return data is ROrganisationUnit;
        }

        public string SerializeData(object data, XtraReport report)
        {
            var unit = (ROrganisationUnit)data;
            return (unit?.Id ?? -1).ToString();
        }

        public bool CanDeserialize(string value, string typeName)
        {
            return typeof(ROrganisationUnit).FullName == typeName;
        }

        public object DeserializeData(string value, string typeName, XtraReport report)
        {
            // For example "17" resolves unit 17, while "-1" or text that is not an integer gives
            // null.
            return int.TryParse(value, out int  id) && id != -1 ? ReportContextImplHolder.GetInstance().GetOrganisationUnit(id) : null;
        }
    }
}
