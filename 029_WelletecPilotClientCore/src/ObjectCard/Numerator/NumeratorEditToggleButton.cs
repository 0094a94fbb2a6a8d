/*
 * Toggle button that, when checked with either Ctrl key held, takes starting text from the
 * numerator preview or a nearby text box and stores it in an attached property for editing.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.ClientCore.ObjectCard.Numerator
{
    internal class NumeratorEditToggleButton : ToggleButton
    {
        protected override void OnChecked(RoutedEventArgs e)
        {
            var textToInit = string.Empty;

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                var editPresenter = LayoutHelper.FindParent<NumeratorEditPresenter>(this);
                var previewTextBlock = editPresenter?.FindChildrenByType<NumeratorPreviewTextBlock>().FirstOrDefault();
                var grid = LayoutHelper.FindParent<Grid>(this);
                var textBoxTextToInit = grid?.FindChildrenByType<TextBox>().FirstOrDefault();
                // Preview text is preferred, and the first text box in the enclosing grid is the
                // fallback.
                textToInit = previewTextBlock?.Text ?? textBoxTextToInit?.Text;
            }

            // Without Ctrl this is an empty string, and it is set before base.OnChecked raises
            // Checked.
            SetValue(EditNumeratorBehavior.TextToInitWithProperty, textToInit);

            base.OnChecked(e);
        }
    }
}
