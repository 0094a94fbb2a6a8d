using ReactiveUI;

namespace Welletec.Pilot.ThreeDStorageLinux.ViewModels
{
    /// <summary>
    /// Base of the client's view models: ReactiveUI's change notification, also raised by name.
    /// </summary>
    public class ViewModelBase : ReactiveObject
    {
        protected void OnPropertyChanged(string propertyName)
        {
            this.RaisePropertyChanged(propertyName);
        }
    }
}
