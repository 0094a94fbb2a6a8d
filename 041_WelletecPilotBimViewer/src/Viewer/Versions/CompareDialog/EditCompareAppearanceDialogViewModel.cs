/*
 * Edits one color through three caller-supplied delegates: read the stored color, read the
 * default, and store a color. Color holds the edited value, converted from ColorS by copying A, R,
 * G and B one to one. Apply writes it back through the setter and is enabled only while it differs
 * from what the getter returns at that moment, so each CanApply check re-reads the stored value.
 * Resetting only changes the edited color; nothing is stored until Apply.
 */
using System;
using System.Windows.Media;
using Welletec.Pilot.BimViewer.ViewModel;
using Welletec.Pilot.Common;
using Welletec.Prism.Commands;

namespace Welletec.Pilot.BimViewer.Viewer.Versions.CompareDialog
{
  public class EditCompareAppearanceDialogViewModel : PropertyChangedBase
  {
    private readonly Func<ColorS> _getColor;
    private readonly Func<ColorS> _getDefaultColor;
    private readonly Action<ColorS> _setColor;
    private Color _color;

    private readonly DelegateCommand _applyCommand;

    public EditCompareAppearanceDialogViewModel(
      Func<ColorS> getColor,
      Func<ColorS> getDefaultColor,
      Action<ColorS> setColor)
    {
      _getColor = getColor;
      _getDefaultColor = getDefaultColor;
      _setColor = setColor;
      _applyCommand = new DelegateCommand(Apply, CanApply);
      ResetToDefaultsCommand = new DelegateCommand(ResetToDefaults);
      Init();
    }

    public void Init()
    {
      Color = FromColorS(_getColor.Invoke());
    }

    public DelegateCommand ApplyCommand => _applyCommand;

    public DelegateCommand ResetToDefaultsCommand { get; }

    public Color Color
    {
      get => _color;
      set
      {
        _color = value;
        NotifyOfPropertyChange();
        // Every edit re-evaluates whether Apply is enabled.
        _applyCommand.RaiseCanExecuteChanged();
      }
    }

    private void Apply()
    {
      _setColor.Invoke(ToColorS(Color));
      // If the getter now returns the stored color, Apply becomes disabled until the next edit.
      _applyCommand.RaiseCanExecuteChanged();
    }

    private bool CanApply()
    {
      return Color != FromColorS(_getColor.Invoke());
    }

    private void ResetToDefaults()
    {
      Color = FromColorS(_getDefaultColor.Invoke());
    }

    private static Color FromColorS(ColorS color) => Color.FromArgb(color.A, color.R, color.G, color.B);

    private static ColorS ToColorS(Color color) => new ColorS(color.A, color.R, color.G, color.B);
  }
}
