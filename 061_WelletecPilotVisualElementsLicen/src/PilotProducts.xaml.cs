using System.Windows.Controls;

namespace Welletec.Pilot.VisualElementsLicense
{
    /// <summary>
    /// Interaction logic for PilotProducts.xaml
    /// </summary>
    public partial class PilotProducts : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; all state and validation are in PilotProductsModel.
        /// </summary>
        public PilotProducts()
        {
            InitializeComponent();
        }
    }
}
