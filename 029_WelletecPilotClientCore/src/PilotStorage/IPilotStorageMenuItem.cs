/*
 * Fluent menu item: each With method returns IPilotStorageMenuItem so calls can chain, and
 * CreateSubmenu returns a builder whose items show up as Subitems.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.ClientCore.PilotStorage
{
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
}
