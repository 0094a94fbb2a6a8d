/*
 * Identifies a tree node by its own id and the id of the model part it belongs to; the
 * parameterless constructor is there for serializers.
 */
using System;

namespace Welletec.Pilot.BimViewer.Tools.SettingsSerialization
{
    [Serializable]
    public class Node
    {
        public Guid Id { get; set; }
        public Guid ModelPartId { get; set; }
        public Node()
        {
        }

        public Node(Guid id, Guid modelPartId)
        {
            Id = id;
            ModelPartId = modelPartId;
        }
    }
}
