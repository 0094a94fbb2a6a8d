/*
 * Menu host that callers fill: items and sub-items by name, with display name, icon bytes, index
 * and an optional enabled flag, plus separators.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.SDK
{
    public interface IMenuHost
    {
        /// <summary>
        /// parentName may be omitted, in which case it is null.
        /// </summary>
        IEnumerable<string> GetItems(string parentName = null);
        void AddItem(string name, string displayName, byte[] icon, int index);
        void AddItem(string name, string displayName, byte[] icon, int index, bool isEnabled);
        void AddSubItem(string parentName, string name, string displayName, byte[] icon, int index);
        void AddSubItem(string parentName, string name, string displayName, byte[] icon, int index, bool isEnabled);
        void AddSeparator(int index);
    }
}
