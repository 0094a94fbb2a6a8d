/*
 * Code-behind for a WPF view that only builds its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.MyAdmin
{
    public partial class PersonEditView
    {
        public PersonEditView()
        {
            // Named XAML elements stay null until this call creates them.
            InitializeComponent();
        }
    }
}
