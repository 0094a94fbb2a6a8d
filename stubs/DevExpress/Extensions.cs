// Stand-in for DevExpress.XtraReports.Extensions: where the report designer keeps report layouts
// (ReportStorageExtension) and the extension that adds parameter types, their editors and the
// serialization of their values (ReportDesignExtension).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Utils.Editors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraReports.Native;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace DevExpress.XtraReports.Extensions
{
    /// <summary>
    /// Keeps a single global storage in a static field and, per context name, registers a design
    /// extension in a locked dictionary and with the serialization and editor services. The base
    /// storage refuses every URL, and the extension's interface members pass through to protected
    /// virtual defaults, with the report taken from the provider or editing context.
    /// </summary>
    public abstract class ReportStorageExtension
    {
        private static ReportStorageExtension _global;

        /// <summary>The storage the designer opens and saves report layouts in.</summary>
        public static void RegisterExtensionGlobal(ReportStorageExtension extension)
        {
            _global = extension;
        }

        internal static ReportStorageExtension Global => _global;

        public virtual bool IsValidUrl(string url) => false;

        public virtual byte[] GetData(string url) => throw new NotSupportedException();

        public virtual void SetData(XtraReport report, string url) => throw new NotSupportedException();

        public virtual bool CanSetData(string url) => false;

        public virtual bool GetStandardUrlsSupported(ITypeDescriptorContext context) => false;
    }

    public class ReportDesignExtension : IDataSerializer, IRepositoryItemCreator
    {
        private static readonly Dictionary<string, ReportDesignExtension> Registered = new Dictionary<string, ReportDesignExtension>();

        /// <summary>Registers the extension under a context name: its serializer and editors serve the reports associated with that name.</summary>
        public static void RegisterExtension(ReportDesignExtension extension, string contextName)
        {
            lock (Registered)
                Registered[contextName] = extension;
            SerializationService.RegisterSerializer(contextName, extension);
            foreach (var type in extension.GetEditableDataTypes())
                DataEditorService.RegisterRepositoryItemCreator(contextName, type, extension);
        }

        public static void AssociateReportWithExtension(XtraReport report, string contextName)
        {
            report.Extensions[SerializationService.Guid] = contextName;
        }

        public virtual void AddParameterTypes(IDictionary<Type, string> dictionary)
        {
        }

        public virtual Type[] GetEditableDataTypes() => Type.EmptyTypes;

        protected virtual RepositoryItem CreateRepositoryItem(Parameter parameter, Type dataType, XtraReport report) => null;

        protected virtual bool CanSerialize(object data) => false;

        protected virtual string SerializeData(object data, XtraReport report) => null;

        protected virtual bool CanDeserialize(string value, string typeName) => false;

        protected virtual object DeserializeData(string value, string typeName, XtraReport report) => null;

        bool IDataSerializer.CanSerialize(object data, object extensionProvider) => CanSerialize(data);

        string IDataSerializer.Serialize(object data, object extensionProvider) => SerializeData(data, extensionProvider as XtraReport);

        bool IDataSerializer.CanDeserialize(string value, string typeName, object extensionProvider) => CanDeserialize(value, typeName);

        object IDataSerializer.Deserialize(string value, string typeName, object extensionProvider) => DeserializeData(value, typeName, extensionProvider as XtraReport);

        RepositoryItem IRepositoryItemCreator.CreateItem(object instance, Type dataType, IEditingContext context) =>
            CreateRepositoryItem(instance as Parameter, dataType, context?.RootComponent as XtraReport);
    }
}
