// Stand-in for DevExpress.XtraReports.Native: the registries that bind a report's custom parameter
// types to a data serializer and to editors under a context name (SerializationService,
// DataEditorService), and their contracts.
using System;
using System.Collections.Generic;
using DevExpress.Utils.Editors;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraReports.Native
{
    public interface IDataSerializer
    {
        bool CanSerialize(object data, object extensionProvider);
        string Serialize(object data, object extensionProvider);
        bool CanDeserialize(string value, string typeName, object extensionProvider);
        object Deserialize(string value, string typeName, object extensionProvider);
    }

    public interface IRepositoryItemCreator
    {
        RepositoryItem CreateItem(object instance, Type dataType, IEditingContext context);
    }

    public static class SerializationService
    {
        /// <summary>The report extension kind under which a report names its serialization context.</summary>
        public const string Guid = "DataSerializationExtension";

        private static readonly Dictionary<string, IDataSerializer> Serializers = new Dictionary<string, IDataSerializer>();

        public static void RegisterSerializer(string name, IDataSerializer serializer)
        {
            lock (Serializers)
                Serializers[name] = serializer;
        }

        public static IDataSerializer Get(string name)
        {
            lock (Serializers)
                return name != null && Serializers.TryGetValue(name, out var serializer) ? serializer : null;
        }
    }

    public static class DataEditorService
    {
        private static readonly Dictionary<(string, Type), IRepositoryItemCreator> Creators = new Dictionary<(string, Type), IRepositoryItemCreator>();

        public static void RegisterRepositoryItemCreator(string name, Type dataType, IRepositoryItemCreator creator)
        {
            lock (Creators)
                Creators[(name, dataType)] = creator;
        }
    }
}

namespace DevExpress.Utils.Editors
{
    public interface IEditingContext
    {
        object RootComponent { get; }
    }
}
