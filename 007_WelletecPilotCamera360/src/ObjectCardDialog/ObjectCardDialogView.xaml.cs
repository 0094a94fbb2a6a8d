/*
 * Code-behind for the object card dialog window; the constructor only loads the layout declared in
 * the matching XAML file.
 */
using System.Windows;
using Welletec.Pilot.SDK.ObjectCard;
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.Camera360.ObjectCardDialog
{
    /// <summary>
    /// Interaction logic for ObjectCardDialogView.xaml
    /// </summary>
    public partial class ObjectCardDialogView : DialogWindow
    {
        public ObjectCardDialogView()
        {
            InitializeComponent();
        }
    }
}
