// Stand-in for Xbim.Common (Xbim.Essentials): the entity interface every IFC entity of a model
// implements; its EntityLabel is the entity's number in the STEP file (#123).
namespace Xbim.Common
{
    public interface IPersistEntity
    {
        int EntityLabel { get; }
        IModel Model { get; }
    }

    /// <summary>Stand-in for Xbim's IModel: a model's entities and factors.</summary>
    public interface IModel
    {
        IModelFactors ModelFactors { get; }
        IReadEntityCollection Instances { get; }
    }

    /// <summary>Stand-in for Xbim's entity collection of a model: entities by their label.</summary>
    public interface IReadEntityCollection
    {
        IPersistEntity this[int label] { get; }
    }

    /// <summary>Stand-in for Xbim's IModelFactors: the model's precision and unit factors.</summary>
    public interface IModelFactors
    {
        double Precision { get; }
        double AngleToRadiansConversionFactor { get; }
    }
}
