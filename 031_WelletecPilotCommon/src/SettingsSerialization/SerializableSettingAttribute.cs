using System;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Marks a public property of an ISupportSettingsSerialization object as a setting that
    /// SettingsSerializer saves and restores.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SerializableSettingAttribute : Attribute
    {
        /// <summary>
        /// Kind stays default(StoreKind), which is kept in the roaming store.
        /// </summary>
        public SerializableSettingAttribute()
        {
        }

        ///<param name="kind">The store the value is kept in.</param>
        ///<param name="isUserSpecific">Kept apart for each Pilot user (IUserNameProvider.UserName).</param>
        ///<param name="version">Raised when the value or the type of the property changes; a value stored under another version goes to ISupportSettingsSerialization.Convert.</param>
        public SerializableSettingAttribute(StoreKind kind, bool isUserSpecific = false, int version = 0)
        {
            Kind = kind;
            IsUserSpecific = isUserSpecific;
            Version = version;
        }

        public StoreKind Kind { get; set; }

        public bool IsUserSpecific { get; set; }

        public int Version { get; set; }
    }
}
