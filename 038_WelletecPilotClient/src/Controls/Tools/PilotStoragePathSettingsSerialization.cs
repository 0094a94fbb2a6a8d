/*
 * Settings object that stores one application-level path under a unique name, and a blank
 * serialization id falls back to the class name.
 */
using System.Collections.Generic;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.Controls.Tools
{
    internal class PilotStoragePathSettingsSerialization : ISupportSettingsSerialization
    {
        public PilotStoragePathSettingsSerialization(string serializationId)
        {
            UniqueName = string.IsNullOrWhiteSpace(serializationId) ? nameof(PilotStoragePathSettingsSerialization) : serializationId;
        }

        [SerializableSetting(StoreKind.Application)]
        public string Path { get; set; }

        public string UniqueName { get; }

        /// <summary>
        /// Adds nothing to the dictionary.
        /// </summary>
        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        /// <summary>
        /// Returns false without altering value, for any version.
        /// </summary>
        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
