// Stand-in for Xbim.Common (Xbim.Essentials): the entity interface every IFC entity of a model
// implements; its EntityLabel is the entity's number in the STEP file (#123).
namespace Xbim.Common
{
    public interface IPersistEntity
    {
        int EntityLabel { get; }
    }
}
