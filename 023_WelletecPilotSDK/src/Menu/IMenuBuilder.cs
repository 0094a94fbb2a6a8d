/*
 * Edits a menu by item name and index. Items and separators are inserted at an index. Items are
 * replaced, removed or opened as submenu builders by name. ItemNames and Count show the current
 * contents.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.SDK.Menu
{
    public interface IMenuBuilder
    {
        IEnumerable<string> ItemNames { get; }
        int Count { get; }
        void AddSeparator(int index);
        IMenuItemBuilder AddItem(string name, int index);
        ICheckableMenuItemBuilder AddCheckableItem(string name, int index);
        IMenuItemBuilder ReplaceItem(string name);
        void RemoveItem(string name);
        IMenuBuilder GetItem(string name);
    }
}
