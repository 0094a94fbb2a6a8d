/*
 * A toolbar button that holds a list of dropdown items and an open flag. The template can bind to
 * these to show the items. Clicking toggles the flag, and releasing the Down key sets it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class ToolbarDropdown : ToolbarButton
    {
        public static readonly DependencyProperty DropdownItemsProperty = 
            DependencyProperty.Register("DropdownItems", typeof(IList), typeof(ToolbarDropdown), new PropertyMetadata(null));

        public static readonly DependencyProperty IsDropDownOpenProperty = 
            DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(ToolbarDropdown), new PropertyMetadata(false));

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

        static ToolbarDropdown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolbarDropdown), new FrameworkPropertyMetadata(typeof(ToolbarDropdown)));
        }

        public ToolbarDropdown()
        {
            // Each instance gets its own empty list so that items added to one dropdown never show
            // up in another.
            DropdownItems = new List<object>();
        }

        protected override void OnClick()
        {
            // The base call runs first, so Click handlers and any bound Command run before the
            // open state flips. For example, a closed dropdown runs its command and then opens.
            base.OnClick();
            IsDropDownOpen = !IsDropDownOpen;
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
            // Releasing Down only opens the dropdown. It never closes it, so a dropdown that is
            // already open stays open.
            if (e.Key == Key.Down)
            {
                IsDropDownOpen = true;
            }
        }
    }
}
