/*
 * A toolbar button that owns a list of dropdown items and an open flag: clicking toggles
 * IsDropDownOpen, and releasing the Down arrow key sets it to true.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Welletec.Pilot.Theme.Controls
{
    public class ToolbarDropdown : ToolbarButton
    {
        public static readonly DependencyProperty DropdownItemsProperty;
        public static readonly DependencyProperty IsDropDownOpenProperty;

        static ToolbarDropdown()
        {
            DropdownItemsProperty = DependencyProperty.Register("DropdownItems", typeof(IList), typeof(ToolbarDropdown), new PropertyMetadata(null));
            IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(ToolbarDropdown), new PropertyMetadata(false));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolbarDropdown), new FrameworkPropertyMetadata(typeof(ToolbarDropdown)));
        }

        public ToolbarDropdown()
        {
            // Each instance gets its own list here, while a list given as the metadata default
            // would be one object shared by every ToolbarDropdown. As a local value it also
            // outranks any style setter for DropdownItems.
            DropdownItems = new List<object>();
        }

        public IList DropdownItems
        {
            get { return (IList)GetValue(DropdownItemsProperty); }
            set { SetValue(DropdownItemsProperty, value); }
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            IsDropDownOpen = !IsDropDownOpen;
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
            // Down only opens; closing comes from a click or from any other code that sets the
            // property.
            if (e.Key == Key.Down)
                IsDropDownOpen = true;
        }
    }
}
