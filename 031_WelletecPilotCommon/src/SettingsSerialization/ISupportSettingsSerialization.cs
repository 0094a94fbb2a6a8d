using System.Collections.Generic;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// An object whose [SerializableSetting] properties SettingsSerializer saves and restores.
    /// UniqueName keys the stored values, so two objects must not share it.
    /// </summary>
    public interface ISupportSettingsSerialization
    {
        string UniqueName { get; }

        /// <summary>
        /// Adds each setting's default value by name; a setting with nothing stored gets it.
        /// </summary>
        void FillDefaultValues(Dictionary<string, object> defaultValuesByName);

        /// <summary>
        /// Gets a value stored under another version of the setting, and that version. Returns true
        /// when value now holds what the property takes; false gives the property its default.
        /// An object that does not implement it converts nothing.
        /// </summary>
        bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
