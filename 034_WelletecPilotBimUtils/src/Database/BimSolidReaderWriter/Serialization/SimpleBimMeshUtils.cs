using System;

namespace Welletec.Pilot.BimUtils.Database.BimSolidReaderWriter.Serialization
{
    /// <summary>
    /// Provides extension methods that convert between SimpleBimMesh and ModelMesh, each returning
    /// a newly created object of the target type.
    /// </summary>
    public static class SimpleBimMeshUtils
    {
        public static ModelMesh ToModelMesh(this SimpleBimMesh simpleMesh)
        {
            return new ModelMesh();
        }

        public static SimpleBimMesh ToSimpleMesh(this ModelMesh mesh)
        {
            return new SimpleBimMesh(Array.Empty<double>(), Array.Empty<uint>());
        }
    }
}
