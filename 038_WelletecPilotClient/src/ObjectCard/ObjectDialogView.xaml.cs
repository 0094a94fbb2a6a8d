using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.ObjectCard
{
    /// <summary>
    /// The object card window DialogService opens to create or edit an object: the document preview
    /// beside the card, and the create or edit buttons its view model's type selects.
    /// </summary>
    public partial class ObjectDialogView : PureWindow
    {
        public ObjectDialogView()
        {
            InitializeComponent();
        }

        public ImageSource AppIcon => ImageLoader.LoadIcon((Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Name, "Images/icon.ico", 16);

        public ObjectDialogViewModel ViewModel
        {
            get => DataContext as ObjectDialogViewModel;
            set => DataContext = value;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
