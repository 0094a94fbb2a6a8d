/*
 * Bridges DevExpress report data serialization to the application's report parameters. Each call
 * asks the provider for the current parameter list and hands the work to the first parameter that
 * accepts the value. The explicit IDataSerializer members ignore the extension provider and
 * forward to the public methods. Callers should check the matching Can method first, because the
 * Serialize and Deserialize paths use First, which throws when nothing matches.
 */
using Welletec.Pilot.SDK.Reports;
using DevExpress.XtraReports.Native;
using System.Linq;

namespace Welletec.Pilot.Pilot.Reports
{
    public class ReportSerializer : IDataSerializer
    {
        /// <summary>
        /// Queried again on every call, so changes in the provider's list take effect without
        /// rebuilding this serializer.
        /// </summary>
        private readonly IReportParameterProvider _reportParameterProvider;

        public ReportSerializer(IReportParameterProvider reportParameterProvider)
        {
            _reportParameterProvider = reportParameterProvider;
        }

        public bool CanSerialize(object data)
        {
            var reportParameters = _reportParameterProvider.GetReportParameters();
            return reportParameters.Any(serializer => serializer.CanSerialize(data));
        }

        public string SerializeData(object data)
        {
            var reportParameters = _reportParameterProvider.GetReportParameters();
            // The earliest match in provider order wins, so a later parameter accepting the same
            // data is never used; InvalidOperationException is thrown when none accepts it.
            var serializer = reportParameters.First(x => x.CanSerialize(data));
            return serializer.SerializeData(data);
        }

        public bool CanDeserialize(string value, string typeName)
        {
            var reportParameters = _reportParameterProvider.GetReportParameters();
            return reportParameters.Any(x => x.CanDeserialize(value, typeName));
        }

        public object DeserializeData(string value, string typeName)
        {
            var reportParameters = _reportParameterProvider.GetReportParameters();
            // Matching uses both the text and the type name, so the same text can go to different
            // parameters depending on typeName.
            var serializer = reportParameters.First(x => x.CanDeserialize(value, typeName));
            return serializer.DeserializeData(value, typeName);
        }

        #region IDataSerializer

        /// <summary>
        /// extensionProvider is not used here or in the other explicit members.
        /// </summary>
        bool IDataSerializer.CanSerialize(object data, object extensionProvider)
        {
            return CanSerialize(data);
        }

        string IDataSerializer.Serialize(object data, object extensionProvider)
        {
            return SerializeData(data);
        }

        bool IDataSerializer.CanDeserialize(string value, string typeName, object extensionProvider)
        {
            return CanDeserialize(value, typeName);
        }

        object IDataSerializer.Deserialize(string value, string typeName, object extensionProvider)
        {
            return DeserializeData(value, typeName);
        }

        #endregion
    }
}
