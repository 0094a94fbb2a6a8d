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

        /// <summary>
        /// Raised when the view model asks the view that shows it to close; the argument is the
        /// dialog result (null: none). The dialog service that opened the view closes it.
        /// </summary>
        public event System.EventHandler<bool?> CloseViewRequested;

        /// <summary>
        /// The result the view model last asked its view to close with (null: not asked, or none).
        /// </summary>
        public bool? CloseResult { get; private set; }

        /// <summary>
        /// Asks the view that shows this view model to close with the given result.
        /// </summary>
        public void CloseView(bool? result = null)
        {
            CloseResult = result;
            NotifyOfPropertyChange(nameof(CloseResult));
            CloseViewRequested?.Invoke(this, result);
        }
    }
}
