/*
 * Stores model objects and also provides attributes: it adds nodes and their tessellation meshes,
 * removes objects by id and exposes a timestamp.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.BimUtils
{
    public interface IBimObjectStorage : IBimAttributesProvider, IStorage
    {
        DateTime BmTimestamp { get; }

        void AddObject(IfcNode node);

        void RemoveObjects(IEnumerable<Guid> ids);
        
        void AddTessellation(Guid id, Guid objectId, ModelMesh mesh);
    }
}
