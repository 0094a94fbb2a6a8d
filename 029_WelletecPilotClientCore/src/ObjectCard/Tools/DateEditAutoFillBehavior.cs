/*
 * Fills an empty date attribute with the current moment when its card control attaches or gains
 * focus, as the attribute's auto-fill configuration chooses. Read-only controls get nothing wired
 * and are never filled.
 */
using Welletec.Pilot.ClientCore.ObjectCard.Controls;
using Welletec.Pilot.ClientCore.ObjectCard.ExtendedDateTime;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;

namespace Welletec.Pilot.ClientCore.ObjectCard.Tools
{
    public class DateEditAutoFillBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            var frameworkElement = AssociatedObject;
            // The DataContext must already be a CardControlViewModel when the behavior attaches,
            // or this cast throws.
            var viewModel = (CardControlViewModel)frameworkElement.DataContext;
            if (viewModel.IsReadOnly)
                return;

            var autoFill = viewModel.Attribute.ParsedConfiguration().DateTimeAttributeConfiguration.AutoFill;

            // OnFocus fills on every keyboard focus while the value is empty; OnOpen fills once,
            // immediately on attach.
            if (autoFill == AttributeAutoFill.OnFocus)
            {
                frameworkElement.GotKeyboardFocus += (o, e) =>
                    SetCurrentDateIfEmpty(viewModel);
            }
            if (autoFill == AttributeAutoFill.OnOpen)
            {
                SetCurrentDateIfEmpty(viewModel);
            }
        }

        private static void SetCurrentDateIfEmpty(CardControlViewModel viewModel)
        {
            // Only a null value is replaced, so an existing date is never overwritten. The
            // extended date view model sets its own end-of-today value instead of DateTime.Now.
            if (viewModel.Value == null)
            {
                if (viewModel is ExtendedDateTimeCardControlViewModel exvm)
                    exvm.SetTodaysEndValue();
                else
                    viewModel.Value = DateTime.Now;
            }
        }
    }
}
