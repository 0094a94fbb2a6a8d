/*
 * A window implementing IView, so a view model can close it; CloseView sets DialogResult before
 * calling Close.
 */
using Welletec.Pilot.Theme.Controls;

namespace Welletec.Pilot.PDF2XPS
{
    public partial class ProgressDialog : PureWindow, IView
    {
        public ProgressDialog()
        {
            InitializeComponent();
        }

        public void CloseView(bool result)
        {
            DialogResult = result;
            Close();
        }
    }
}
