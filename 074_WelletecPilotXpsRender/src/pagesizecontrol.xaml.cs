using System.Windows.Controls;

namespace Welletec.Pilot.XpsRender
{
    /// <summary>
    /// Логика взаимодействия для PageSizeControl.xaml
    /// </summary>
    public partial class PageSizeControl : UserControl
    {
        /// <summary>
        /// Code-behind for the page size view; all content comes from the XAML.
        /// </summary>
        public PageSizeControl()
        {
            InitializeComponent();
        }
    }
}
