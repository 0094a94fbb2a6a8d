using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.DataClasses
{
    public static class INTypeExtensions
    {
        /// <summary>
        /// The type's attributes shown in the tree, in display order: the ones an object's title is
        /// made of (see INObjectExtensions.GetTitle).
        /// </summary>
        public static IEnumerable<INAttribute> DisplayAttributes(this INType type)
        {
            return type.Attributes.Where(x => x.ShowInTree).OrderBy(x => x.DisplaySortOrder);
        }
    }
}
