/*
 * Maps a toolbar item to one of seven templates by the interface it implements, falling back to
 * the base selector, which returns null.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Theme.Controls
{
    internal class ToolbarStripeItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ButtonTemplate { get; set; }
        public DataTemplate ToggleButtonTemplate { get; set; }
        public DataTemplate MenuButtonTemplate { get; set; }
        public DataTemplate SplitButtonTemplate { get; set; }
        public DataTemplate DropdownButtonTemplate { get; set; }
        public DataTemplate InputTemplate { get; set; }
        public DataTemplate TextTemplate { get; set; }
        
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Checks run in order and the first match wins, so an item implementing both
            // IToolbarMenuButtonItem and IToolbarButtonItem gets MenuButtonTemplate. Testing
            // IToolbarButtonItem earlier would send the later kinds to ButtonTemplate. A template
            // property left unset returns null.
            if (item is IToolbarMenuButtonItem)
                return MenuButtonTemplate;
            if (item is IToolbarSplitButtonItem)
                return SplitButtonTemplate;
            if (item is IToolbarToggleButtonItem)
                return ToggleButtonTemplate;
            if (item is IToolbarDropdownButtonItem)
                return DropdownButtonTemplate;
            if (item is IToolbarInputItem)
                return InputTemplate;
            if (item is IToolbarButtonItem)
                return ButtonTemplate;
            if (item is IToolbarContentItem)
                return TextTemplate;
            return base.SelectTemplate(item, container);
        }
    }
}
