/*
 * Builder interfaces for a shell context menu. Items are added or inserted by command name,
 * configured through With calls that each return an item so calls can be chained, and may open a
 * nested builder as a submenu. ShellResult gives the status codes Ok and Error.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.VirtualFileSystem.ContextMenu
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

    public interface IPilotStorageMenuItem
    {
        IPilotStorageMenuItem WithHeader(string text);

        IPilotStorageMenuItem WithCommand(Guid commandId);

        IPilotStorageMenuItem WithIcon16X16(byte[] bytes);

        IPilotStorageMenuItem WithIsEnabled(bool value);

        IPilotStorageMenuBuilder CreateSubmenu();

        IEnumerable<IPilotStorageMenuItem> Subitems { get; }
        
        string Name { get; }

        Guid CommandId { get; }
    }
    
    [ComVisible(false)]
    public enum ShellResult
    {
        Ok = 0,
        Error = 1,
    }
}
