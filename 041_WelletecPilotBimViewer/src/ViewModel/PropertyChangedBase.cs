using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Welletec.Pilot.BimViewer.ViewModel
{
    /// <summary>
    /// Base of the viewer's view models: raises PropertyChanged for the property named.
    /// </summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called without a name, it names the calling property.
        /// </summary>
        public virtual void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Tells the listeners that every property may have changed (an empty name).
        /// </summary>
        public void NotifyOfAllPropertiesChanged()
        {
            NotifyOfPropertyChange(string.Empty);
        }

        /// <summary>
        /// The result a dialog's view model closes its window with (BimDialogWindow binds its
        /// DialogResult to it); null while the dialog is open.
        /// </summary>
        public bool? CloseResult { get; private set; }

        protected void CloseView(bool? result)
        {
            CloseResult = result;
            NotifyOfPropertyChange(nameof(CloseResult));
        }
    }
}
