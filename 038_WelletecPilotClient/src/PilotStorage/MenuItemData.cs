/*
 * Protobuf contract for one menu entry: header text, command Guid, icon bytes and an enabled flag,
 * with Subitems nesting further entries into a tree.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ProtoBuf;

namespace Welletec.Pilot.Client.PilotStorage
{
    [ComVisible(false)]
    [ProtoContract]
    public class MenuItemData
    {
        /// <summary>
        /// Subitems has a private setter, so it starts as an empty list that callers add to.
        /// </summary>
        public MenuItemData()
        {
            Subitems = new List<MenuItemData>();
        }

        [ProtoMember(1)]
        public string Header { get; set; }

        [ProtoMember(2)]
        public Guid CommandId { get; set; }

        [ProtoMember(3)]
        public byte[] Icon { get; set; }

        [ProtoMember(4)]
        public bool IsEnabled { get; set; }

        [ProtoMember(5)]
        public List<MenuItemData> Subitems { get; private set; }
    }
}
