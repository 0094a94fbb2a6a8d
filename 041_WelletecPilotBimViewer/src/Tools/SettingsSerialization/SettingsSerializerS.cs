/*
 * Saves and restores the properties of settings objects that are marked with SerializableSetting,
 * using XmlSerializer and a file store keyed by the object's UniqueName. Save reads each marked
 * public property into a SerializablePropertyInfo with its Version and writes them all as one
 * SerializableObjectInfo. Restore loads that record and, for each property, applies the stored
 * value when the versions match and otherwise the default from FillDefaultValues; with no default,
 * the property keeps its value. Unreadable data and failed assignments are swallowed, so Restore
 * falls back quietly instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.Bim.DataProvider;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.BimViewer.Tools.SettingsSerialization
{
    /// <summary>
    /// Key/value pair with a parameterless constructor and settable properties, the shape
    /// XmlSerializer needs; the known-type list uses it as a list of int?-to-RectS pairs.
    /// </summary>
    [Serializable]
    public class PairS<TK, TV>
    {
        public PairS()
        {
        }

        public PairS(TK key, TV value)
        {
            Key = key;
            Value = value;
        }

        public TK Key { get; set; }
        
        public TV Value { get; set; }
    }

    public class SettingsSerializer : ISettingsSerializer
    {
        /// <summary>
        /// Set by every constructor call, so it refers to the serializer built most recently.
        /// </summary>
        public static ISettingsSerializer Current;

        private readonly XmlSerializer _serializer;
        private readonly SettingsStore _store;

        public SettingsSerializer()
        {
            // The extra types let the serializer write and read setting values whose runtime types
            // appear in GetKnownTypes.
            _serializer = new XmlSerializer(typeof(SerializableObjectInfo),GetKnownTypes().ToArray());
            _store = new SettingsStore(GetLocalPath());
            Current = this;
        }

        public void Save(object obj)
        {
            if (!IsSerializable(obj))
                throw new NotSupportedException($"{obj.GetType()} doesn't implement ISupportSettingsSerialization interface.");

            var serializable = (ISupportSettingsSerialization)obj;

            // Settings are grouped by Kind and user-specific flag; all groups are serialized as one
            // SerializableObjectInfo under the object's UniqueName, which Restore reads for each group.
            var allGroups = GetPropertiesMarkedWithAttribute(serializable).GroupBy(x => Tuple.Create(x.Kind, x.IsUserSpecific));
            var serializableProperties = new List<SerializablePropertyInfo>();
            foreach (var g in allGroups)
            {
                foreach (var info in g)
                {
                    var property = serializable.GetType().GetProperty(info.Name, BindingFlags.Instance | BindingFlags.Public);
                    if (property == null)
                        throw new InvalidOperationException("Property " + info.Name + " hasn't been found");

                    // Each entry carries the attribute's Version at save time, which Restore later
                    // compares with the declared Version to decide whether to use the value.
                    serializableProperties.Add(new SerializablePropertyInfo
                    {
                        PropertyName = info.Name,
                        Value = property.GetValue(serializable, null),
                        Version = info.Version
                    });
                }
            }
            var serializableObjectInfo = new SerializableObjectInfo
            {
                Properties = serializableProperties.ToArray()
            };

            using (var ms = new MemoryStream())
            {
                _serializer.Serialize(ms, serializableObjectInfo);
                if (serializable == null) throw new NullReferenceException("serializableObject");
                // SettingsStore.Save swallows write errors, so Save reports nothing when a file
                // cannot be written.
                _store.Save(serializable.UniqueName, ms.ToArray());
            }
        }

        public string GetLocalPath()
        {
            return DirectoryProvider.RoamingApplicationSettingsFolder;
        }

        public void Restore(object obj)
        {
            if (!IsSerializable(obj))
                throw new NotSupportedException(obj.GetType().Name + " doesn't implement ISupportSettingsSerialization interface.");

            var serializable = (ISupportSettingsSerialization)obj;

            var settings = GetPropertiesMarkedWithAttribute(serializable).ToArray();
            var defaultValues = new Dictionary<string, object>();
            // Only names added here have a fallback; a setting without a default keeps its current
            // value when nothing usable is stored.
            serializable.FillDefaultValues(defaultValues);

            var allGroups = settings.GroupBy(x => Tuple.Create(x.Kind, x.IsUserSpecific));
            foreach (var g in allGroups)
            {
                // Every group reads the same UniqueName record, so each group sees all stored
                // properties and picks its own by name.
                var bytes = _store.Load(serializable.UniqueName); 
                var objectInfo = bytes != null ? SafeDeserialize(bytes) : null;
                // Has to run before the version comparison below, so that a record with an
                // object-level Version is compared property by property.
                TryConvertVersionFromOldFormat(objectInfo);

                foreach (var setting in g)
                {
                    var property = serializable.GetType().GetProperty(setting.Name, BindingFlags.Instance | BindingFlags.Public);
                    // No stored record, or one that failed to deserialize, leaves only the
                    // defaults.
                    if (objectInfo == null)
                    {
                        if (defaultValues.ContainsKey(setting.Name))
                            property.SetValue(serializable, defaultValues[setting.Name], null);
                        continue;
                    }

                    var serializableProperty = objectInfo.Properties.FirstOrDefault(x => x.PropertyName == setting.Name);
                    if (serializableProperty != null)
                    {
                        // A SetValue failure, such as a stored value whose type does not fit the
                        // property, is swallowed; the property keeps its previous value and the
                        // default is not applied. For example, a setting declared at Version 2
                        // with a stored entry at Version 1 gets its default.
                        try
                        {
                            if (setting.Version == serializableProperty.Version)
                                property.SetValue(serializable, serializableProperty.Value, null);  // only if versions are equal
                            else if (defaultValues.ContainsKey(setting.Name))
                                property.SetValue(serializable, defaultValues[setting.Name], null);
                        }
                        catch
                        {
                            // fail silently
                        }
                    }
                    else if (defaultValues.ContainsKey(setting.Name))
                    {
                        // A property that is absent from the stored record takes its default if
                        // one exists.
                        property.SetValue(serializable, defaultValues[setting.Name], null);
                    }
                }
            }
        }

        /// <summary>
        /// A nonzero object-level Version replaces every property's Version. A record with Version
        /// 3 makes all its entries Version 3, so only settings declared at Version 3 accept their
        /// stored values.
        /// </summary>
        private static void TryConvertVersionFromOldFormat(SerializableObjectInfo objectInfo)
        {
            if (objectInfo != null && objectInfo.Version != 0)
                foreach (var serializablePropertyInfo in objectInfo.Properties)
                    serializablePropertyInfo.Version = objectInfo.Version;
        }

        /// <summary>
        /// Any deserialization failure, such as malformed or truncated XML, gives null, which
        /// Restore treats like a missing record.
        /// </summary>
        private SerializableObjectInfo SafeDeserialize(byte[] bytes)
        {
            SerializableObjectInfo info = null;
            try
            {
                using (var ms = new MemoryStream(bytes))
                {
                    info = (SerializableObjectInfo)_serializer.Deserialize(ms);
                } 
            }
            catch
            {
                // fail silently
            }
         
            return info;
        }

        public bool IsSerializable(object obj)
        {
            return obj is ISupportSettingsSerialization;
        }

        /// <summary>
        /// Yields each public instance property that carries SerializableSettingAttribute,
        /// inherited attributes included, and reads only the first attribute found.
        /// </summary>
        private static IEnumerable<SettingInfo> GetPropertiesMarkedWithAttribute(object obj)
        {
            var properties = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var pi in properties)
            {
                var d = pi.GetCustomAttributes(typeof(SerializableSettingAttribute), true);
                if (d.Length != 0)
                {
                    var attribute = (SerializableSettingAttribute)d[0];
                    yield return new SettingInfo(pi.Name, attribute.Kind, attribute.IsUserSpecific, attribute.Version);
                }
            }
        }

        /// <summary>
        /// A setting whose value type is not listed here may fail to be written or read by the
        /// serializer.
        /// </summary>
        private IEnumerable<Type> GetKnownTypes()
        {
            return new[]
            {
                typeof(GuidListS), 
                typeof(GridInfoS), 
                typeof(GridDefinitionS), 
                typeof(List<Guid>),
                typeof(ProjectParamsS),
                typeof(CameraPosition),
                typeof(RenderOptions),
                typeof(MeasurementToolsSettings),
                typeof(List<int>),
                typeof(List<string>),
                typeof(SortStateS),
                typeof(RectS),
                typeof(List<PairS<int?, RectS>>),
                typeof(Node),
                typeof(List<Node>),
                typeof(ColorS),
            };
        }
    }
    
}
