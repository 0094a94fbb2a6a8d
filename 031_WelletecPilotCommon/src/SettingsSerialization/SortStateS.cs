using System;
using System.ComponentModel;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// A list's sort: the property sorted by and the direction.
    /// </summary>
    [Serializable]
    public class SortStateS
    {
        /// <summary>
        /// Public parameterless constructor required by XmlSerializer.
        /// </summary>
        public SortStateS()
        {
        }

        public SortStateS(string propertyName, ListSortDirection sortDirection)
        {
            PropertyName = propertyName;
            SortDirection = sortDirection;
        }

        public string PropertyName { get; set; }

        public ListSortDirection SortDirection { get; set; }
    }
}
