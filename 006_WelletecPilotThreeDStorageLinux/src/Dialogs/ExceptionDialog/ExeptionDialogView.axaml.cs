/*
 * Dialog view whose constructor builds its content from the paired Avalonia XAML markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Welletec.Pilot.ThreeDStorageLinux.Themes.Tools.Converters;
using Welletec.Pilot.ThreeDStorageLinux.Dialogs.Tools;
using Welletec.Pilot.ThreeDStorageLinux.Themes.Tools;

namespace Welletec.Pilot.ThreeDStorageLinux.Dialogs.ExceptionDialog;
public class ExeptionDialogView : PilotDialog
{
    public ExeptionDialogView()
    {
        InitializeComponent();

    }

    /// <summary>
    /// Loads the matching .axaml markup into this instance; skipping it leaves the dialog without
    /// its declared controls.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
