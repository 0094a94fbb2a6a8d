// The view models' base class, named by its callers in Welletec.Pilot.VisualElements.Tools;
// the property-change notification is Caliburn.Micro's (Caliburn.Micro.Core, served).
namespace Welletec.Pilot.VisualElements.Tools
{
    public class PropertyChangedBase : Caliburn.Micro.PropertyChangedBase
    {
        /// <summary>
        /// Tells the bindings that every property may have changed (Caliburn's Refresh: a change
        /// notice with an empty property name).
        /// </summary>
        protected void NotifyOfAllPropertiesChanged()
        {
            Refresh();
        }
    }
}
