using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// A list of ids, as settings keep it.
    /// </summary>
    [Serializable]
    public class GuidListS
    {
        private List<Guid> _list = new List<Guid>();

        /// <summary>
        /// Copies the list given; a null list throws.
        /// </summary>
        public static GuidListS FromList(IList<Guid> list)
        {
            return new GuidListS { _list = list.ToList() };
        }

        public List<Guid> List
        {
            get { return _list; }
            set { _list = value; }
        }
    }
}
