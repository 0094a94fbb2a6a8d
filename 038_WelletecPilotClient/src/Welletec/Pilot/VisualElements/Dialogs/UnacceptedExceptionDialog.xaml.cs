/*
 * Code-behind for a dialog whose look and behavior live entirely in its XAML; the constructor only
 * loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Theme;
using Welletec.Pilot.Client.Properties;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.VisualElements.Dialogs
{
    public partial class UnacceptedExceptionDialog
    {
        public UnacceptedExceptionDialog()
        {
            InitializeComponent();
        }
    }
}
