/*
 * Data holders for remark types and their kinds. Each type has an id, name, title, icon bytes and
 * a list of kinds, and each kind has colour, fill and stroke strings.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Common
{
    public class RemarkTypeProxy
    {
        public string TypeName { get; set; }
        public string TypeTitle { get; set; }
        public byte[] Icon { get; set; }
        public int TypeId { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is never null unless a caller assigns null.
        /// </summary>
        public IList<RemarkKindProxy> Kinds { get; set; } = new List<RemarkKindProxy>();
    }

    public class RemarkKindProxy
    {
        public string Kind { get; set; }
        public string Color { get; set; }
        public string Fill { get; set; }
        public string Stroke { get; set; }
    }
}
