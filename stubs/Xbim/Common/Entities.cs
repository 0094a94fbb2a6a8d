// Stand-in for Xbim.Common (Xbim.Essentials): the entity interface every IFC entity of a model
// implements (its EntityLabel is the entity's number in the STEP file, #123), the model with its
// header, factors and entity collection, and the value-type interfaces of the schema's values.
using System;
using System.Collections.Generic;
using Xbim.Common.Metadata;

namespace Xbim.Common
{
    public interface IPersist
    {
    }

    public interface IPersistEntity : IPersist
    {
        int EntityLabel { get; }
        IModel Model { get; }
        ExpressType ExpressType { get; }
    }

    /// <summary>Stand-in for Xbim's IModel: a model's header, entities and factors.</summary>
    public interface IModel
    {
        IModelFactors ModelFactors { get; }
        IReadEntityCollection Instances { get; }
        IStepFileHeader Header { get; }
    }

    /// <summary>Stand-in for Xbim's entity collection of a model: entities by their label and by type.</summary>
    public interface IReadEntityCollection : IEnumerable<IPersistEntity>
    {
        IPersistEntity this[int label] { get; }
        long Count { get; }
        IEnumerable<T> OfType<T>() where T : IPersist;
        /// <summary>Xbim's form with activation; all entities are read at once here, so it is OfType.</summary>
        IEnumerable<T> OfType<T>(bool activate) where T : IPersist;
        T FirstOrDefault<T>() where T : IPersist;
    }

    /// <summary>Stand-in for Xbim's IModelFactors: the model's precision and unit factors.</summary>
    public interface IModelFactors
    {
        double Precision { get; }
        double AngleToRadiansConversionFactor { get; }
        double LengthToMetresConversionFactor { get; }
    }

    /// <summary>The header of a STEP file (FILE_DESCRIPTION, FILE_NAME, FILE_SCHEMA).</summary>
    public interface IStepFileHeader
    {
        IStepFileSchema FileSchema { get; }
        IStepFileName FileName { get; }
        IStepFileDescription FileDescription { get; }
        /// <summary>The first schema name of FILE_SCHEMA.</summary>
        string SchemaVersion { get; }
        /// <summary>The ViewDefinition [...] of FILE_DESCRIPTION.</summary>
        string ModelViewDefinition { get; }
        /// <summary>The originating system of FILE_NAME.</summary>
        string CreatingApplication { get; }
    }

    public interface IStepFileSchema
    {
        IList<string> Schemas { get; }
    }

    public interface IStepFileName
    {
        string Name { get; }
        string TimeStamp { get; }
        IList<string> AuthorName { get; }
        IList<string> Organization { get; }
        string PreprocessorVersion { get; }
        string OriginatingSystem { get; }
        string AuthorizationName { get; }
    }

    public interface IStepFileDescription
    {
        IList<string> Description { get; }
        string ImplementationLevel { get; }
    }

    public interface IExpressValueType
    {
        Type UnderlyingSystemType { get; }
        object Value { get; }
    }

    public interface IExpressStringType : IExpressValueType { new string Value { get; } }
    public interface IExpressRealType : IExpressValueType { new double Value { get; } }
    public interface IExpressNumberType : IExpressValueType { new double Value { get; } }
    public interface IExpressIntegerType : IExpressValueType { new long Value { get; } }
    public interface IExpressBooleanType : IExpressValueType { new bool Value { get; } }
    public interface IExpressLogicalType : IExpressValueType { new bool? Value { get; } }
    public interface IExpressBinaryType : IExpressValueType { new byte[] Value { get; } }
    public interface IExpressEnumerable { }
    public interface IExpressComplexType : IExpressValueType, IExpressEnumerable
    {
        IEnumerable<object> Properties { get; }
    }
}
