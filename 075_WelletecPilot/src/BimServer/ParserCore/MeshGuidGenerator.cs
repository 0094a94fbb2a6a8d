namespace Welletec.Pilot.BimServer.ParserCore
{
    using System;

    /// <summary>
    /// Supplies a new identifier for each generated mesh.
    /// </summary>
    public class MeshGuidGenerator : IMeshGuidGenerator
    {
        public Guid GetGuid()
        {
            return Guid.NewGuid();
        }
    }
}
