// The view models' base class, named by its callers in Welletec.Pilot.VisualElements.Tools;
// the property-change notification is Caliburn.Micro's (Caliburn.Micro.Core, served).
namespace Welletec.Pilot.VisualElements.Tools
{
    public class PropertyChangedBase : Caliburn.Micro.PropertyChangedBase
    {
    }
}
