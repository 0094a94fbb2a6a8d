/*
 * Code-behind for the personal filters editor; its constructor only loads the layout defined in
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Adapters.FilterSettings
{
    /// <summary>
    /// Логика взаимодействия для PersonalFiltersEditView.xaml
    /// </summary>
    public partial class PersonalFiltersEditView : UserControl
    {
        public PersonalFiltersEditView()
        {
            InitializeComponent();
        }
    }
}
