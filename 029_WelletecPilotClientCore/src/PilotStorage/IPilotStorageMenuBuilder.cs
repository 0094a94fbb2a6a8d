/*
 * Edits a menu: it appends or inserts items by command name, adds separators and removes items at
 * an index, and returns a nested builder by name.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore.PilotStorage
{
    public interface IPilotStorageMenuBuilder
    {
        IPilotStorageMenuItem AddItem(string commandName);
        IPilotStorageMenuItem InsertItem(string commandName, int index);
        IEnumerable<IPilotStorageMenuItem> Items { get; }
        void AddSeparator(int index);
        void RemoveItemAt(int index);
        IPilotStorageMenuBuilder GetItem(string name);
    }
}
