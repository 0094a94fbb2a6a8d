/*
 * Code-behind that ties a color canvas to the shared DiffColor.Instance setting. It loads the
 * stored color, writes every non-null selection back, and resets to DiffColor.DefaultColor through
 * a link.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Welletec.Pilot.Common;
using Welletec.Pilot.Render;
using Microsoft.Practices.Prism.Commands;

namespace Welletec.Pilot.XpsRender.Viewer
{
    /// <summary>
    /// Логика взаимодействия для DiffColorPicker.xaml
    /// </summary>
    public partial class DiffColorPicker : UserControl
    {
        public DiffColorPicker()
        {
            InitializeComponent();

            var color = DiffColor.Instance.Color;

            // The handler is attached before the initial color is assigned, so any change event
            // that assignment raises is stored. The reset link only sets the canvas and relies on
            // this handler to save the color.
            colorCanvas.SelectedColorChanged += ColorCanvas_SelectedColorChanged;
            hlResetToDefault.Command = new DelegateCommand(() =>
            {
                var c = DiffColor.DefaultColor;
                colorCanvas.SelectedColor = Color.FromArgb(c.A, c.R, c.G, c.B);
            });

            colorCanvas.SelectedColor = Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private void ColorCanvas_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            if (e.NewValue == null)
                return;

            var color = e.NewValue.Value;
            DiffColor.Instance.Color = new ColorS(color.A, color.R, color.G, color.B);
        }
    }
}
