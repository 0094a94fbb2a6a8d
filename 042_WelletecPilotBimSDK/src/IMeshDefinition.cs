using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Bim.SDK
{
    /// <summary>
    /// A triangle mesh: three floats per vertex and normal, three indices per triangle, two per
    /// edge.
    /// </summary>
    public interface IMeshDefinition
    {
        IEnumerable<float> Vertices { get; }

        IEnumerable<float> Normals { get; }

        IEnumerable<uint> Indices { get; }

        IEnumerable<uint> EdgeIndices { get; }
    }

    public interface IMeshDefinitionId
    {
        Guid MeshId { get; }

        Guid ModelPartId { get; }
    }

    /// <summary>
    /// A mesh placed in the model with its color.
    /// </summary>
    public interface IMeshInstance
    {
        IMeshDefinitionId MeshDefinitionId { get; }

        Color Color { get; }

        Matrix4x4 Placement { get; }
    }

    /// <summary>
    /// A collision found between two elements.
    /// </summary>
    public interface ICollision
    {
        Guid Id { get; }

        IModelElementId FirstElementId { get; }

        IModelElementId SecondElementId { get; }

        DateTime FoundDateTime { get; }

        IMeshDefinition MeshDefinition { get; }

        double[] Transformation { get; }

        Guid StateId { get; }

        string Name { get; }

        double Volume { get; }

        string FirstType { get; }

        string SecondType { get; }
    }
}
