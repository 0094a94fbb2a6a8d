/*
 * Converts RObject report values to and from their Guid id text, resolving ids through the shared
 * report context. Deserializing returns null for any unusable input instead of throwing.
 */
namespace Welletec.Pilot.Pilot.Reports
{
    using System;
    using DevExpress.XtraReports.UI;
    using Reports;

    internal class ObjectSerializer : IReportPartSerializer
    {
        public bool CanSerialize(object data)
        {
            return data is RObject;
        }

        public string SerializeData(object data, XtraReport report)
        {
            var reportObject = (RObject)data;
            // A null object is written as the empty Guid, which DeserializeData reads back as
            // null.
            return (reportObject?.Id ?? Guid.Empty).ToString();
        }

        public bool CanDeserialize(string value, string typeName)
        {
            return typeof(RObject).FullName == typeName;
        }

        /// <param name="value">Object id</param>
        public object DeserializeData(string value, string typeName, XtraReport report)
        {
            if (!Guid.TryParse(value, out Guid id))
                return null;

            if (id == Guid.Empty)
                return null;

            var robj = (ReportContextImplHolder.GetInstance().GetObject(id));
            if (robj == null)
                return null;

            // An object whose source is not in the Loaded state, or that is deleted, also comes
            // back as null.
            if (robj.GetSource().DataState != ProjectionsRepository.DataState.Loaded)
                return null;

            return robj.IsDeleted ? null : robj;

        }
    }
}
