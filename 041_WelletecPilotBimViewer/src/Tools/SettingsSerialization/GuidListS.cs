/*
 * Wraps a list of GUIDs in a serializable type and converts to and from plain lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.BimViewer.Tools.SettingsSerialization
{
    [Serializable]
    public class GuidListS
    {
        private List<Guid> _list = new List<Guid>();

        public static IList<Guid> ToList(GuidListS lists)
        {
            // Hands out the internal list itself, so changes made through it change the wrapper.
            return lists._list;
        }

        public static GuidListS FromList(IList<Guid> list)
        {
            // Copies the input, so later changes to the source list do not reach the wrapper.
            return new GuidListS { _list = list.ToList() };
        }

        public List<Guid> List
        {
            get => _list;
            set => _list = value;
        }
    }
}
