/*
 * Code-behind for the type list control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Welletec.Pilot.Client.Dialogs.SaveProjectDialog
{
    public partial class TypesView : UserControl
    {
        public TypesView()
        {
            InitializeComponent();
        }
    }
}
