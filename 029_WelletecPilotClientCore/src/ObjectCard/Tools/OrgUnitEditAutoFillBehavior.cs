/*
 * Attached property that wires a one-time auto-fill of an org unit attribute on first keyboard
 * focus. Setting ViewModel runs OnViewModelChanged, which reads the view model from the element's
 * DataContext rather than from the new property value. It skips read-only controls and subscribes
 * only when the configuration asks for fill on focus. On first focus the handler unsubscribes
 * itself and finds the enclosing ObjectCardView. It then asks that card's view model for a value
 * and writes it only if the attribute is still empty.
 */
using Welletec.Pilot.ClientCore.ObjectCard.OrgUnits.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Tools;
using System.Windows;
using System.Windows.Input;

namespace Welletec.Pilot.ClientCore.ObjectCard.Tools
{
    public class OrgUnitEditAutoFillBehavior
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.RegisterAttached(
            "ViewModel", typeof(OrgUnitCardControlViewModel), typeof(OrgUnitEditAutoFillBehavior), new PropertyMetadata(null, OnViewModelChanged));

        public static void SetViewModel(DependencyObject element, OrgUnitCardControlViewModel value)
        {
            element.SetValue(ViewModelProperty, value);
        }

        public static OrgUnitCardControlViewModel GetViewModel(DependencyObject element)
        {
            return (OrgUnitCardControlViewModel)element.GetValue(ViewModelProperty);
        }

        private static void OnViewModelChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var element = (FrameworkElement)sender;
            var viewModel = (OrgUnitCardControlViewModel)element.DataContext;
            if (viewModel.IsReadOnly)
                return;
            var autoFill = viewModel.Attribute.ParsedConfiguration().OrgUnitAttributeConfiguration.AutoFill;

            if (autoFill == AttributeAutoFill.OnFocus)
                element.GotKeyboardFocus += OrgUnitItemsControlGotKeyboardFocus;
        }

        private static void OrgUnitItemsControlGotKeyboardFocus(
            object sender,
            KeyboardFocusChangedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            // Unsubscribing before the fill makes it a one-shot, even when no value is found.
            element.GotKeyboardFocus -= OrgUnitItemsControlGotKeyboardFocus;
            var viewModel = (OrgUnitCardControlViewModel)element.DataContext;
            // FindParent's result is used without a null check. A card DataContext of another type
            // yields null, and the fill is then skipped.
            var objectCardViewModelBase = LayoutHelper.FindParent<ObjectCardView>(element).DataContext as ObjectCardViewModelBase;
            AutoFillOrgUnitIfEmpty(viewModel, objectCardViewModelBase);
        }

        private static void AutoFillOrgUnitIfEmpty(
            Controls.CardControlViewModel viewModel,
            ObjectCardViewModelBase objectCardViewModel)
        {
            if (viewModel.Value != null)
                return;
            var autoFillUnitValue = objectCardViewModel?.GetAutoFillOrgUnitAttributeValue(viewModel.Attribute);
            if (autoFillUnitValue == null)
                return;
            viewModel.Value = autoFillUnitValue;
        }
    }
}
