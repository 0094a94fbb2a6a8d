using System;
using System.ComponentModel;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// The sort state chosen for one tree node, kept in the settings by the node's id.
    /// </summary>
    [Serializable]
    public class NodeSortStateS : SortStateS
    {
        /// <summary>
        /// Public parameterless constructor required by XmlSerializer.
        /// </summary>
        public NodeSortStateS()
        {
        }

        public NodeSortStateS(Guid id, string propertyName, ListSortDirection sortDirection) : base(propertyName, sortDirection)
        {
            Id = id;
        }

        public Guid Id { get; set; }
    }
}
