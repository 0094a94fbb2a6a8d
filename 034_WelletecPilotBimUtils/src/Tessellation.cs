using System;

namespace Welletec.Pilot.BimUtils
{
    /// <summary>
    /// One row of the tessellations table: a mesh of an element at one revision.
    /// </summary>
    public class Tessellation
    {
        public Guid Id { get; set; }

        public Guid NodeId { get; set; }

        public DateTime Revision { get; set; }

        public ModelMesh ModelMesh { get; set; }
    }
}
