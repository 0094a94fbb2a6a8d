/*
 * Integer spin control whose Number is clamped by coercion to the range 1 to Maximum. Number
 * changes through the up and down buttons, the arrow and plus/minus keys, or digits typed into
 * numericTextBox. Changing Maximum re-coerces Number, and after each step the caret moves to the
 * end of the text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Welletec.Pilot.XpsRender.Printer.Common
{
  public partial class NumericUpDown : UserControl
  {
    public static readonly DependencyProperty NumberProperty = DependencyProperty.Register(
       "Number", typeof(int), typeof(NumericUpDown),
       new UIPropertyMetadata(1, null, CoerceNumberValueCallback));

    // Using a DependencyProperty as the backing store for Maximum. 
    public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
        "Maximum", typeof(int), typeof(NumericUpDown),
        new UIPropertyMetadata(MaximumChangedCallback));

    public NumericUpDown()
    {
      InitializeComponent();
    }

    public int Number
    {
      get { return (int)GetValue(NumberProperty); }
      set { SetValue(NumberProperty, value); }
    }

    public int Maximum
    {
      get { return (int)GetValue(MaximumProperty); }
      set { SetValue(MaximumProperty, value); }
    }

    private static void MaximumChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      d.CoerceValue(NumberProperty);
    }

    /// <summary>
    /// The Maximum test runs first: with Maximum 5, a value of 7 becomes 5 and 0 becomes 1.
    /// Maximum's metadata gives no default, so it reads 0 until set, and a Number of 1 is then
    /// coerced to 0.
    /// </summary>
    private static object CoerceNumberValueCallback(DependencyObject d, object value)
    {
      var maximum = (int)d.GetValue(MaximumProperty);

      if ((int)value > maximum)
      {
        return maximum;
      }

      if ((int)value < 1)
      {
        return 1;
      }

      return value;
    }

    /// <summary>
    /// Only top-row digits and the listed editing keys reach the text box. All other keys are
    /// marked handled, including numpad digits and Up, Down, plus and minus; those last four then
    /// step the number.
    /// </summary>
    private void OnTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key < Key.D0 || e.Key > Key.D9)
      {
        if (e.Key != Key.Back && e.Key != Key.Tab && e.Key != Key.Left && e.Key != Key.Right && e.Key != Key.Home && e.Key != Key.End && e.Key != Key.Delete && e.Key != Key.Return)
        {
          e.Handled = true;
        }
      }

      if (e.Key == Key.Up || e.Key == Key.OemPlus)
      {
        IncreaseNumber();
        return;
      }

      if (e.Key == Key.Down || e.Key == Key.OemMinus)
      {
        DecreaseNumber();
        return;
      }
    }

    private void OnButtonUpClick(object sender, RoutedEventArgs e)
    {
      IncreaseNumber();
    }

    private void OnButtonDownClick(object sender, RoutedEventArgs e)
    {
      DecreaseNumber();
    }


    /// <summary>
    /// UpdateTarget re-reads Number into the text, so typed text that was coerced shows the clamped
    /// value once focus leaves.
    /// </summary>
    private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
    {
      numericTextBox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
    }

    private void IncreaseNumber()
    {
      try
      {
        // Only increasing checks the limit. Decreasing relies on coercion, so 1 minus 1 is stored
        // as 1.
        if (Number < Maximum)
        {
          Number++;
        }

        SetTextBoxCarretPosition();
      }
      catch
      {
      }
    }

    private void DecreaseNumber()
    {
      try
      {
        Number--;
        SetTextBoxCarretPosition();
      }
      catch
      {
      }
    }

    private void SetTextBoxCarretPosition()
    {
      numericTextBox.SelectionStart = numericTextBox.Text.Length;
    }
  }
}
