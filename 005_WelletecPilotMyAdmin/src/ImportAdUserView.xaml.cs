using System.Linq;
using System.Windows.Controls;

namespace Welletec.Pilot.MyAdmin
{
    /// <summary>
    /// The Active Directory import dialog: a domain picked, its users selected in the grid.
    /// </summary>
    public partial class ImportAdUserView
    {
        public ImportAdUserView()
        {
            InitializeComponent();
        }

        private void OnUsersDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is ImportAdUserViewModel viewModel)
                viewModel.SelectedUsers = adUsersDataGrid.SelectedItems.Cast<AdUserViewModel>().ToList();
        }
    }
}
