/*
 * Declares an attached boolean property, IsHovered, with typed getter and setter helpers usable on
 * any element.
 */
using System.Windows;

namespace Welletec.Pilot.Controls
{
  public class MouseExt
  {
    /// <summary>
    /// Inherits lets descendants read a value set on an ancestor; unset, it reads false.
    /// </summary>
    public static readonly DependencyProperty IsHoveredProperty = DependencyProperty.RegisterAttached(
      "IsHovered", typeof(bool), typeof(MouseExt),
      new FrameworkPropertyMetadata(false) { Inherits = true });

    public static void SetIsHovered(DependencyObject element, bool value)
    {
      element.SetValue(IsHoveredProperty, value);
    }

    public static bool GetIsHovered(DependencyObject element)
    {
      return (bool)element.GetValue(IsHoveredProperty);
    }
  }
}
