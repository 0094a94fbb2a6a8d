using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Bim.SDK
{
    /// <summary>
    /// Identifies an element within a model part.
    /// </summary>
    public interface IModelElementId
    {
        Guid ModelPartId { get; }

        Guid ElementId { get; }
    }

    /// <summary>
    /// An element of a model at one version.
    /// </summary>
    public interface IModelElement
    {
        IModelElementId Id { get; }

        IModelElementId ParentId { get; }

        string Name { get; }

        string Type { get; }

        DateTime Version { get; }
    }

    public interface IProperty
    {
        string Name { get; }

        string Unit { get; }

        object Value { get; }
    }

    public interface IPropertySet
    {
        string Name { get; }

        IEnumerable<IProperty> Properties { get; }

        string Type { get; }
    }
}
