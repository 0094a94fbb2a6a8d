using System.Windows;

namespace Welletec.Pilot.Converter
{
    /// <summary>
    /// The conversion window, owned by the host's window; its content is its view model.
    /// </summary>
    public class MainWindow : Window
    {
        public MainWindow(IMainWindowOwnerService ownerService)
        {
            Title = "Pilot Converter";
            Width = 600;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ownerService.SetOwner(this);
        }

        internal MainViewModel ViewModel
        {
            get { return DataContext as MainViewModel; }
            set
            {
                DataContext = value;
                Content = value;
            }
        }
    }
}
