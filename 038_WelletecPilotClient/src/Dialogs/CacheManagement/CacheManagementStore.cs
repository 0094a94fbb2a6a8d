/*
 * Keeps the cache dialog's clear options in global settings, restoring them on construction and
 * writing them back only when Save is called. Flags are stored as lists of 0/1 integers and as
 * key/integer pairs, and are converted to and from bools and a dictionary on each get and set.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.Dialogs.CacheManagement
{
    internal class CacheManagementStore: ISupportSettingsSerialization, ICacheManagementStore
    {
        public CacheManagementStore()
        {
            SettingsSerializer.Current.Restore(this);
        }
        [SerializableSetting(StoreKind.Global)]
        public List<int> ClearOptionValues { get; set; }
        [SerializableSetting(StoreKind.Global)]
        public List<PairS<string, int>> ExtensionsClearOptions { get; set; }
        /// <summary>
        /// A null argument leaves the stored values unchanged; otherwise each true becomes 1 and
        /// each false 0, so [true, false] is stored as [1, 0].
        /// </summary>
        public void SetClearOptions(IEnumerable<bool> options)
        {
            if (options == null)
                return;

            ClearOptionValues = options.Select(o => o ? 1 : 0).ToList();
        }

        /// <summary>
        /// When nothing was restored, this falls back to three enabled options and keeps them in
        /// the property, so a later Save writes them; any nonzero value reads as true.
        /// </summary>
        public IList<bool> GetClearOptions()
        {
            if (ClearOptionValues == null)
                ClearOptionValues = new List<int> { 1, 1, 1, };
            return ClearOptionValues.Select(o => o != 0).ToList();
        }

        /// <summary>
        /// Returns a new dictionary on each call, empty when nothing is stored; if the stored pairs
        /// repeat a key, the last value wins.
        /// </summary>
        public Dictionary<string, bool> GetExtensionsClearOptions()
        {
            var extensions = new Dictionary<string, bool>();
            if (ExtensionsClearOptions == null)
                return extensions;

            foreach (var item in ExtensionsClearOptions)
                extensions[item.Key] = item.Value != 0;

            return extensions;

        }

        /// <summary>
        /// Unlike SetClearOptions, a null argument sets the stored list to null.
        /// </summary>
        public void SetExtensionsClearOptions(Dictionary<string, bool> options)
        {
            ExtensionsClearOptions = options?.Select(o => new PairS<string, int> { Key = o.Key, Value = o.Value ? 1 : 0 }).ToList();
        }

        public void Save()
        {
            SettingsSerializer.Current.Save(this);
        }

        public string UniqueName => "CacheManagementStore";

        public void FillDefaultValues(Dictionary<string, object> defaultValuesByName)
        {
        }

        public bool Convert(ref object value, int version)
        {
            return false;
        }
    }
}
