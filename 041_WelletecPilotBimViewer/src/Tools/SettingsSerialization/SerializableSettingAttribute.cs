/*
 * Marks properties to be stored as settings, with a store kind, a per-user flag and a version;
 * SettingInfo carries the same facts for a named setting.
 */
using System;

namespace Welletec.Pilot.BimViewer.Tools.SettingsSerialization
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SerializableSettingAttribute : Attribute
    {
        public int Version { get; set; }
        public SettingsStoreKind Kind { get; set; }
        public bool IsUserSpecific { get; set; }

        /// <summary>
        /// A bare [SerializableSetting] binds to this constructor, because C# prefers the overload
        /// that needs no optional arguments. On this path Kind keeps its default instead of being
        /// set to Roaming.
        /// </summary>
        public SerializableSettingAttribute()
        {
        }

        ///<param name="version">Версия Property, увеличивать на 1 при изменении значений или типа Property</param>
        public SerializableSettingAttribute(bool isUserSpecific = false, int version = 0)
        {
            Version = version;
            IsUserSpecific = isUserSpecific;
            Kind = SettingsStoreKind.Roaming;
        }
    }

    /// <summary>
    /// Plain holder that pairs a setting name with a store kind, a per-user flag and a version.
    /// </summary>
    public class SettingInfo
    {
        public string Name { get; set; }
        public SettingsStoreKind Kind { get; set; }
        public bool IsUserSpecific { get; set; }
        public int Version { get; set; }

        public SettingInfo(string name, SettingsStoreKind kind, bool isUserSpecific, int version)
        {
            Name = name;
            Kind = kind;
            IsUserSpecific = isUserSpecific;
            Version = version;
        }
    }
}
