using System.ComponentModel;

namespace Welletec.Pilot.BimViewer.ViewModel
{
    /// <summary>
    /// Base of the viewer's view models: raises PropertyChanged for the property named.
    /// </summary>
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void NotifyOfPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
