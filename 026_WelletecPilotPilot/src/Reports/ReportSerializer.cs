/*
 * Combines the organisation-unit and object serializers behind the reporting library's
 * IDataSerializer interface. Each call goes to the first inner serializer that accepts the value
 * or type name. The explicit interface members pass the extension provider on as the report only
 * when it is an XtraReport, and otherwise pass null.
 */
namespace Welletec.Pilot.Pilot.Reports
{
    using System.Linq;
    using DevExpress.XtraReports.Native;
    using DevExpress.XtraReports.UI;

    public class ReportSerializer : IDataSerializer
    {
        private readonly IReportPartSerializer[] _innerSerializers =
        {
            new OrganisationUnitSerializer(), 
            new ObjectSerializer()
        };

        public bool CanSerialize(object data)
        {
            return _innerSerializers.Any(serializer => serializer.CanSerialize(data));
        }

        /// <summary>
        /// Call CanSerialize first: First throws InvalidOperationException when no inner serializer
        /// accepts the data.
        /// </summary>
        public string SerializeData(object data, XtraReport report)
        {
            return _innerSerializers.First(x => x.CanSerialize(data)).SerializeData(data, report);
        }

        public bool CanDeserialize(string value, string typeName)
        {
            return _innerSerializers.Any(x => x.CanDeserialize(value, typeName));
        }

        public object DeserializeData(string value, string typeName, XtraReport report)
        {
            // Likewise, call CanDeserialize first, or First throws when no inner serializer claims
            // the type name.
            return _innerSerializers.First(x => x.CanDeserialize(value, typeName)).DeserializeData(value, typeName, report);
        }

        bool IDataSerializer.CanSerialize(object data, object extensionProvider)
        {
            return CanSerialize(data);
        }

        string IDataSerializer.Serialize(object data, object extensionProvider)
        {
            return SerializeData(data, extensionProvider as XtraReport);
        }

        bool IDataSerializer.CanDeserialize(string value, string typeName, object extensionProvider)
        {
            return CanDeserialize(value, typeName);
        }

        object IDataSerializer.Deserialize(string value, string typeName, object extensionProvider)
        {
            return DeserializeData(value, typeName, extensionProvider as XtraReport);
        }
    }
}
