using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using log4net;
using Welletec.Pilot.BimViewer.Tools.SettingsSerialization;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Saves the [SerializableSetting] properties of an ISupportSettingsSerialization object as XML
    /// and restores them. The properties are grouped by the store their kind and user scope name
    /// (SettingsStoreFactory); each group is one SerializableObjectInfo, a file named after the
    /// object's UniqueName in that store.
    /// </summary>
    public class SettingsSerializer : ISettingsSerializer
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(SettingsSerializer));

        /// <summary>
        /// The program's serializer, set through LayoutSerializer.SetApplicationSettingsSerializer.
        /// </summary>
        public static ISettingsSerializer Current { get; internal set; }

        private readonly SettingsStoreFactory _storeFactory;
        private readonly Type[] _knownTypes;
        private readonly string _productName;
        private readonly ConcurrentDictionary<Type, XmlSerializer> _serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        public SettingsSerializer(SettingsStoreFactory storeFactory, CommonKnownTypeProvider knownTypeProvider, string productName)
            : this(storeFactory, knownTypeProvider.GetKnownTypes(), productName)
        {
        }

        public SettingsSerializer(SettingsStoreFactory storeFactory, IEnumerable<Type> knownTypes, string productName)
        {
            _storeFactory = storeFactory;
            _knownTypes = knownTypes.ToArray();
            _productName = productName;
        }

        /// <summary>
        /// Throws NotSupportedException for an object that is not ISupportSettingsSerialization.
        /// </summary>
        public void Save(object obj)
        {
            var serializable = AsSerializable(obj);
            var serializer = GetSerializer(serializable);
            foreach (var group in GetSettings(serializable).GroupBy(x => GetStore(x.Attribute)))
            {
                var objectInfo = new SerializableObjectInfo
                {
                    Properties = group.Select(x => new SerializablePropertyInfo
                    {
                        PropertyName = x.Property.Name,
                        Value = x.Property.GetValue(serializable, null),
                        Version = x.Attribute.Version
                    }).ToArray()
                };

                using (var ms = new MemoryStream())
                {
                    serializer.Serialize(ms, objectInfo);
                    group.Key.Save(GetFileName(serializable), ms.ToArray());
                }
            }
        }

        /// <summary>
        /// A stored value of the setting's version is set; one of another version goes through
        /// the object's Convert, and a value it does not convert, like a setting with nothing
        /// stored, gets the default from FillDefaultValues, if there is one. A value that cannot be
        /// set leaves the property as it is.
        /// </summary>
        public void Restore(object obj)
        {
            var serializable = AsSerializable(obj);
            var serializer = GetSerializer(serializable);
            var defaultValues = new Dictionary<string, object>();
            serializable.FillDefaultValues(defaultValues);

            foreach (var group in GetSettings(serializable).GroupBy(x => GetStore(x.Attribute)))
            {
                var bytes = group.Key.Load(GetFileName(serializable));
                var objectInfo = bytes != null ? SafeDeserialize(serializer, bytes) : null;
                foreach (var setting in group)
                {
                    var stored = objectInfo?.Properties?.FirstOrDefault(x => x.PropertyName == setting.Property.Name);
                    try
                    {
                        if (stored != null && stored.Version == setting.Attribute.Version)
                        {
                            setting.Property.SetValue(serializable, stored.Value, null);
                            continue;
                        }

                        var value = stored?.Value;
                        if (stored != null && serializable.Convert(ref value, stored.Version))
                            setting.Property.SetValue(serializable, value, null);
                        else if (defaultValues.TryGetValue(setting.Property.Name, out var defaultValue))
                            setting.Property.SetValue(serializable, defaultValue, null);
                    }
                    catch (Exception e)
                    {
                        _logger.Warn($"Setting {setting.Property.Name} of {serializable.UniqueName} is not restored", e);
                    }
                }
            }
        }

        private static ISupportSettingsSerialization AsSerializable(object obj)
        {
            if (obj is ISupportSettingsSerialization serializable)
                return serializable;
            throw new NotSupportedException($"{obj?.GetType()} doesn't implement ISupportSettingsSerialization interface.");
        }

        private SettingsStore GetStore(SerializableSettingAttribute attribute)
        {
            return _storeFactory.GetStore(attribute.Kind, attribute.IsUserSpecific, _productName);
        }

        /// <summary>
        /// The unique name with the characters a file name can't hold replaced.
        /// </summary>
        private static string GetFileName(ISupportSettingsSerialization serializable)
        {
            return LocalStorage.ProjectItemNameExtensions.ReplaceInvalidPathCharacters(serializable.UniqueName ?? string.Empty, '_');
        }

        /// <summary>
        /// Public instance properties, inherited ones too, with the first SerializableSetting
        /// attribute each; those of kind None or Session are kept in no store.
        /// </summary>
        private static IEnumerable<(PropertyInfo Property, SerializableSettingAttribute Attribute)> GetSettings(object obj)
        {
            foreach (var property in obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                var attribute = (SerializableSettingAttribute)property.GetCustomAttributes(typeof(SerializableSettingAttribute), true).FirstOrDefault();
                if (attribute != null && attribute.Kind != StoreKind.None && attribute.Kind != StoreKind.Session)
                    yield return (property, attribute);
            }
        }

        /// <summary>
        /// One XmlSerializer an object type, knowing the known types and the types of the
        /// object's settings (built once: each XmlSerializer made with extra types is a new
        /// assembly).
        /// </summary>
        private XmlSerializer GetSerializer(ISupportSettingsSerialization serializable)
        {
            return _serializers.GetOrAdd(serializable.GetType(), type =>
            {
                var settingTypes = GetSettings(serializable)
                    .Select(x => Nullable.GetUnderlyingType(x.Property.PropertyType) ?? x.Property.PropertyType)
                    .Where(IsXmlSerializable);
                return new XmlSerializer(typeof(SerializableObjectInfo), _knownTypes.Union(settingTypes).ToArray());
            });
        }

        private static bool IsXmlSerializable(Type type)
        {
            if (type == typeof(object) || type == typeof(string) || type.IsPrimitive || type.IsInterface || type.IsAbstract)
                return false;
            if (typeof(System.Collections.IDictionary).IsAssignableFrom(type))
                return false;
            return type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null;
        }

        /// <summary>
        /// A file that can't be read gives null, as a missing one does.
        /// </summary>
        private static SerializableObjectInfo SafeDeserialize(XmlSerializer serializer, byte[] bytes)
        {
            try
            {
                using (var ms = new MemoryStream(bytes))
                {
                    return (SerializableObjectInfo)serializer.Deserialize(ms);
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Stored settings are not readable", e);
                return null;
            }
        }
    }
}
