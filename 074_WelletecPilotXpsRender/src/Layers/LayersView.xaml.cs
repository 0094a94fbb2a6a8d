/*
 * Code-behind for the layers panel. A Space press with no modifiers toggles visibility of the
 * selected layers through the view model and marks the key handled, so the list doesn't process it
 * further.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Welletec.Pilot.XpsRender.Layers
{
    public partial class LayersView : UserControl
    {
        public LayersView()
        {
            InitializeComponent();
        }

        private void OnLayersPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Space || Keyboard.Modifiers != ModifierKeys.None)
                return;
            if (DataContext is LayersViewModel vm)
            {
                vm.ToggleSelected();
                e.Handled = true;
            }
        }
    }
}
