/*
 * Attached behavior that forwards an element's WPF validation state to its view model. Setting
 * Enable to true adds a Validation.Error handler once per element, guarded by AlreadyAttached.
 * Each error event then recomputes the element's state and pushes it to an
 * ISingleValidationErrorHandler in the DataContext. It also pushes it to an
 * IValidationErrorsHandler taken from the DataContext or, failing that, from the
 * ValidationErrorsHandler property. Setting Enable to false keeps the handler but runs one update,
 * which clears the element's entries because hasError is then false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Tools
{
    public class ValidationErrorBehavior
    {
        /// <summary>
        /// Marks elements that already carry the Validation.Error handler, so turning Enable off
        /// and on again does not add a second handler.
        /// </summary>
        public static readonly DependencyProperty AlreadyAttachedProperty =
            DependencyProperty.RegisterAttached("AlreadyAttached", typeof (bool), typeof(ValidationErrorBehavior), new PropertyMetadata(false));

        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached("Enable", typeof(bool), typeof(ValidationErrorBehavior), new PropertyMetadata(false, Enable));

        public static readonly DependencyProperty ValidationErrorsHandlerProperty =
            DependencyProperty.RegisterAttached("ValidationErrorsHandler", typeof(IValidationErrorsHandler), typeof(ValidationErrorBehavior), new PropertyMetadata(null));

        public static void SetAlreadyAttached(DependencyObject element, bool value)
        {
            element.SetValue(AlreadyAttachedProperty, value);
        }

        public static bool GetAlreadyAttached(DependencyObject element)
        {
            return (bool) element.GetValue(AlreadyAttachedProperty);
        }

        public static void SetEnable(DependencyObject element, bool value)
        {
            element.SetValue(EnableProperty, value);
        }

        public static bool GetEnable(DependencyObject element)
        {
            return (bool)element.GetValue(EnableProperty);
        }


        public static void SetValidationErrorsHandler(UIElement element, IValidationErrorsHandler value)
        {
            element.SetValue(ValidationErrorsHandlerProperty, value);
        }
        
        public static IValidationErrorsHandler GetValidationErrorsHandler(UIElement element)
        {
            return (IValidationErrorsHandler)element.GetValue(ValidationErrorsHandlerProperty);
        }

        private static void Enable(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element == null) return;
            if ((bool) e.NewValue)
            {
                if ((bool) element.GetValue(AlreadyAttachedProperty)) return;
                // Validation.Error is raised only for bindings with NotifyOnValidationError and
                // bubbles up. Errors from child elements therefore also arrive here. The sender is
                // still this element, so its own HasError is what gets recomputed.
                element.AddHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>(OnValidationError));
                element.SetValue(AlreadyAttachedProperty, true);
            }
            else
            {
                // Null args are fine because OnValidationError never reads e. With Enable now
                // false, hasError evaluates false and both handlers get cleared.
                OnValidationError(element, null);
            }
        }

        private static void OnValidationError(object sender, ValidationErrorEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element == null) return;
            // Reading Enable here means a handler left attached after Enable is turned off reports
            // no error.
            var hasError = Validation.GetHasError(element) && (bool)element.GetValue(EnableProperty);
            var singlehandler = element.DataContext as ISingleValidationErrorHandler;
            if (singlehandler != null)
            {
                singlehandler.HasValidationError = hasError;
                // The Count check guards the [0] index; only the first error's content is stored
                // in Error.
                if (hasError && Validation.GetErrors(element).Count > 0)
                {
                    singlehandler.Error = Validation.GetErrors(element)[0].ErrorContent.ToString();
                }
                else
                {
                    singlehandler.Error = null;
                }
            }
            // The DataContext takes priority. The attached property is used only when the
            // DataContext does not implement IValidationErrorsHandler.
            var vhandler = (element.DataContext as IValidationErrorsHandler) ??
                                (IValidationErrorsHandler)element.GetValue(ValidationErrorsHandlerProperty);
            if (vhandler != null)
            {
                if (vhandler.Errors == null)
                {
                    // The handler must create its Errors dictionary before any error event
                    // arrives, or every event throws here.
                    throw new InvalidOperationException("Словарь ошибок Errors должен быть проинициализирован перед использованием");
                }
                if (hasError)
                {
                    List<string> errors = Validation.GetErrors(element).Select(x => x.ErrorContent.ToString()).ToList();
                    // Errors is keyed by element, so each element holds one entry. The indexer
                    // adds or replaces that entry with the current list of error texts.
                    vhandler.Errors[element] = errors;
                }
                else
                {
                    if (vhandler.Errors.ContainsKey(element))
                    {
                        vhandler.Errors.Remove(element);
                    }
                }
                // Called after every event that reaches a handler, even when the stored errors did
                // not change.
                vhandler.OnErrorsChanged();
            }
        }
    }
}
