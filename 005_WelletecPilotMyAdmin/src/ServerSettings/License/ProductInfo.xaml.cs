using System.Windows.Controls;

namespace Welletec.Pilot.MyAdmin.ServerSettings.License
{
    /// <summary>
    /// Логика взаимодействия для ProductInfo.xaml
    /// </summary>
    public partial class ProductInfo : UserControl
    {
        /// <summary>
        /// Layout comes from the markup, so named elements exist only after InitializeComponent.
        /// </summary>
        public ProductInfo()
        {
            InitializeComponent();
        }
    }
}
