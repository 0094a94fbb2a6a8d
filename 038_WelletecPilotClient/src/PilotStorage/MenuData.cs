/*
 * Protobuf contract for a menu reply: a ShellResult plus the top-level MenuItemData list, which
 * the constructor creates empty because its setter is private.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ProtoBuf;

namespace Welletec.Pilot.Client.PilotStorage
{
    [ComVisible(false)]
    [ProtoContract]
    public class MenuData
    {
        public MenuData()
        {
            Items = new List<MenuItemData>();
        }

        [ProtoMember(1)]
        public ShellResult Result { get; set; }

        [ProtoMember(2)]
        public List<MenuItemData> Items { get; private set; }
    }
}
