/*
 * Picks a WPF data template for each toolbar stripe item by testing which toolbar item interface
 * it implements.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.Theme.Controls
{
    class TollbarStripeItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each template is returned as is, so leaving one unset yields null for that item kind.
        /// </summary>
        public DataTemplate ButtonTemplate { get; set; }
        public DataTemplate ToggleButtonTemplate { get; set; }
        public DataTemplate MenuButtonTemplate { get; set; }
        public DataTemplate DropdownButtonTemplate { get; set; }
        public DataTemplate InputTemplate { get; set; }
        public DataTemplate TextTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The first match wins, so an item implementing several of these interfaces gets the
            // earliest template in this order.
            if (item is IToolbarMenuButtonItem)
            {
                return MenuButtonTemplate;
            }
            else if (item is IToolbarToggleButtonItem)
            {
                return ToggleButtonTemplate;
            }
            else if (item is IToolbarDropdownButtonItem)
            {
                return DropdownButtonTemplate;
            }
            else if (item is IToolbarInputItem)
            {
                return InputTemplate;
            }
            else if (item is IToolbarButtonItem)
            {
                return ButtonTemplate;
            }
            else if (item is IToolbarContentItem)
            {
                return TextTemplate;
            }
            // Items matching no interface fall back to the base selector, which returns null.
            return base.SelectTemplate(item, container);
        }
    }
}
