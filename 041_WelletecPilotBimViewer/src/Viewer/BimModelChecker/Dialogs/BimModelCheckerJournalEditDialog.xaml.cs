using Welletec.Pilot.BimViewer.Controls.Dialogs;

namespace Welletec.Pilot.BimViewer.Viewer.BimModelChecker.Dialogs
{
    public partial class BimModelCheckerJournalEditDialog : BimPureWindow
    {
        /// <summary>
        /// Code-behind only loads the XAML layout; the dialog adds no behaviour of its own.
        /// </summary>
        public BimModelCheckerJournalEditDialog()
        {
            InitializeComponent();
        }
    }
}
