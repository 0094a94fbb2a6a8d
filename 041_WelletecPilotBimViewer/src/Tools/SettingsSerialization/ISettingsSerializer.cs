/*
 * Contracts for saving and restoring an object's settings. Roaming is the only store kind and also
 * its default value.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer.Tools.SettingsSerialization
{
    public interface ISettingsSerializer
    {
        void Save(object obj);
        void Restore(object obj);
        bool IsSerializable(object obj);
        string GetLocalPath();
    }

    public enum SettingsStoreKind
    {
        Roaming
    }

    public interface ISupportSettingsSerialization
    {
        string UniqueName { get; }
        /// <summary>
        /// Fills a dictionary the caller supplies, keyed by setting name, instead of returning a
        /// new one.
        /// </summary>
        void FillDefaultValues(Dictionary<string, object> defaultValuesByName);
    }
}
