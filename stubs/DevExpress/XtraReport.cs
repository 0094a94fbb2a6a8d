// Stand-in for DevExpress.XtraReports (XtraReports.v*.dll): ScriptingReportBase and XtraReport.
// The layout (name, scripts, parameters) is written and read as XML; parameter values of types the
// report's data serialization context handles go through the serializer registered for it
// (SerializationService), others as invariant text. CreateDocument builds no pages: the reporting
// engine is not here.
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Native;
using DevExpress.XtraReports.Parameters;

namespace DevExpress.XtraReports
{
    public class ScriptingReportBase : Component
    {
        private readonly PrintingSystemBase _printingSystem = new PrintingSystemBase();

        public bool IsDisposed { get; private set; }

        public PrintingSystemBase PrintingSystem => IsDisposed ? null : _printingSystem;

        protected override void Dispose(bool disposing)
        {
            IsDisposed = true;
            base.Dispose(disposing);
        }
    }
}

namespace DevExpress.XtraReports.UI
{
    public class XtraReport : ScriptingReportBase
    {
        internal const string LayoutElement = "XtraReportsLayoutSerializer";

        public string Name { get; set; }

        public string ScriptsSource { get; set; } = string.Empty;

        public ParameterCollection Parameters { get; } = new ParameterCollection();

        /// <summary>Extension names by kind; ReportDesignExtension.AssociateReportWithExtension sets the data serialization one.</summary>
        public System.Collections.Generic.IDictionary<string, string> Extensions { get; } = new System.Collections.Generic.Dictionary<string, string>();

        public PageList Pages => PrintingSystem?.Pages ?? new PageList();

        public void CreateDocument()
        {
            PrintingSystem?.BeginDocument();
        }

        public void SaveLayoutToXml(Stream stream)
        {
            var root = new XElement(LayoutElement,
                new XAttribute("Name", Name ?? string.Empty),
                new XElement("ScriptsSource", ScriptsSource ?? string.Empty),
                new XElement("Parameters", Parameters.Select(p => new XElement("Parameter",
                    new XAttribute("Name", p.Name ?? string.Empty),
                    new XAttribute("Type", p.Type.FullName),
                    new XAttribute("MultiValue", p.MultiValue),
                    new XAttribute("Value", SerializeValue(p.Value))))));
            var data = System.Text.Encoding.UTF8.GetBytes(root.ToString());
            stream.Write(data, 0, data.Length);
        }

        public void LoadLayoutFromXml(Stream stream, bool throwOnError)
        {
            XElement root;
            try
            {
                root = XElement.Load(stream);
            }
            catch (System.Xml.XmlException)
            {
                if (throwOnError)
                    throw;
                return;
            }
            Name = (string)root.Attribute("Name");
            ScriptsSource = (string)root.Element("ScriptsSource") ?? string.Empty;
            Parameters.Clear();
            foreach (var p in root.Element("Parameters")?.Elements("Parameter") ?? Enumerable.Empty<XElement>())
            {
                // The type name only chooses how the value is read back; it is not assigned to the
                // parameter here, whereas DevExpress restores each parameter's type from the
                // layout.
                var typeName = (string)p.Attribute("Type");
                Parameters.Add(new Parameter
                {
                    Name = (string)p.Attribute("Name"),
                    MultiValue = (bool)p.Attribute("MultiValue"),
                    Value = DeserializeValue((string)p.Attribute("Value"), typeName)
                });
            }
        }

        private IDataSerializer Serializer =>
            Extensions.TryGetValue(SerializationService.Guid, out var name) ? SerializationService.Get(name) : null;

        private string SerializeValue(object value)
        {
            if (value == null)
                return string.Empty;
            var serializer = Serializer;
            if (serializer != null && serializer.CanSerialize(value, this))
                return serializer.Serialize(value, this);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private object DeserializeValue(string value, string typeName)
        {
            var serializer = Serializer;
            if (serializer != null && serializer.CanDeserialize(value, typeName, this))
                return serializer.Deserialize(value, typeName, this);
            var type = Type.GetType(typeName);
            if (type == null || type == typeof(object))
                return value;
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
        }
    }
}
