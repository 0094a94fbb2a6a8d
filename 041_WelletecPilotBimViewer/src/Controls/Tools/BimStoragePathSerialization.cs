/*
 * Settings holder for one stored path, saved as a roaming, user-specific setting under UniqueName.
 * It supplies no default values, and Convert returns false for every version without changing the
 * value.
 */
using System.Collections.Generic;
using Welletec.Pilot.BimViewer.Tools.SettingsSerialization;

namespace Welletec.Pilot.BimViewer.Controls.Tools
{
    class BimStoragePathSerialization : ISupportSettingsSerialization
    {

        public BimStoragePathSerialization(string serializationId)
        {
            // A null, empty or whitespace id falls back to the class name, e.g. " " gives
            // "BimStoragePathSerialization".
            UniqueName = string.IsNullOrWhiteSpace(serializationId) ? nameof(BimStoragePathSerialization) : serializationId;
        }

        [SerializableSetting(Kind = SettingsStoreKind.Roaming, IsUserSpecific = true)]
        public string Path { get; set; }
        public string UniqueName { get; }
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
