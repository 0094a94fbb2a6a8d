/*
 * Behavior that listens for validation error events on its element and pushes the element's error
 * state into view-model handlers. On each event it passes the element's HasError flag and first
 * message to an ISingleValidationErrorHandler data context. It also passes the full message list,
 * keyed by the element, to an IValidationErrorsHandler. That handler comes from the data context,
 * or from the attached property when the data context is not one. Lists are stored while errors
 * exist and removed once they clear, and OnErrorsChanged follows every update.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class ValidationErrorBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty ValidationErrorsHandlerProperty =
            DependencyProperty.RegisterAttached("ValidationErrorsHandler", typeof(IValidationErrorsHandler), typeof(ValidationErrorBehavior), new PropertyMetadata(null));

        public static void SetValidationErrorsHandler(UIElement element, IValidationErrorsHandler value)
        {
            element.SetValue(ValidationErrorsHandlerProperty, value);
        }

        public static IValidationErrorsHandler GetValidationErrorsHandler(UIElement element)
        {
            return (IValidationErrorsHandler)element.GetValue(ValidationErrorsHandlerProperty);
        }
        
        protected override void OnAttached()
        {
            // Validation.Error is raised only by bindings with NotifyOnValidationError set, and it
            // bubbles, so events from child elements also arrive here. The state read afterwards
            // is always that of AssociatedObject itself.
            AssociatedObject.AddHandler(System.Windows.Controls.Validation.ErrorEvent, new System.EventHandler<System.Windows.Controls.ValidationErrorEventArgs>(OnValidationError));
        }

        protected override void OnDetaching()
        {
            // A new delegate for the same instance method compares equal, so this removes the
            // handler added in OnAttached.
            AssociatedObject.RemoveHandler(System.Windows.Controls.Validation.ErrorEvent, new System.EventHandler<System.Windows.Controls.ValidationErrorEventArgs>(OnValidationError));
        }

        private void OnValidationError(object sender, System.Windows.Controls.ValidationErrorEventArgs e)
        {
            bool hasValidationError = System.Windows.Controls.Validation.GetHasError(AssociatedObject);
            var viewModel = AssociatedObject.DataContext as ISingleValidationErrorHandler;
            if (viewModel != null)
            {
                viewModel.HasValidationError = hasValidationError;
                // Count is checked in addition to HasError, and only the first message is passed
                // on. In every other case Error is reset to null.
                if (hasValidationError && System.Windows.Controls.Validation.GetErrors(AssociatedObject).Count > 0)
                {
                    viewModel.Error = System.Windows.Controls.Validation.GetErrors(AssociatedObject)[0].ErrorContent.ToString();
                }
                else
                {
                    viewModel.Error = null;
                }
            }

            // The data context takes precedence over the attached property. The property is read
            // from AssociatedObject, so it must be set on the element the behavior is attached to.
            var viewModel2 = AssociatedObject.DataContext as IValidationErrorsHandler;
            if (viewModel2 == null)
            {
                viewModel2 =
                    (IValidationErrorsHandler) AssociatedObject.GetValue(ValidationErrorsHandlerProperty);
            }

            if (viewModel2 != null)
            {
                // The dictionary is never created here, so a handler whose Errors is null stops
                // the update with an exception.
                if (viewModel2.Errors == null)
                {
                    throw new System.InvalidOperationException("Словарь ошибок Errors должен быть проинициализирован перед использованием");
                }

                if (hasValidationError)
                {
                    var errors = System.Windows.Controls.Validation.GetErrors(AssociatedObject);
                    var errorsCollection = errors.Select(x => x.ErrorContent.ToString()).ToList();
                    // Indexer assignment replaces any earlier list for this element, so repeated
                    // events do not pile up. Example: two failing rules give one list with both
                    // messages.
                    viewModel2.Errors[AssociatedObject] = errorsCollection;
                }
                else
                {
                    if (viewModel2.Errors.ContainsKey(AssociatedObject))
                    {
                        viewModel2.Errors.Remove(AssociatedObject);
                    }
                }
                // Runs on both the add and the remove path, after the dictionary is up to date.
                viewModel2.OnErrorsChanged();
            }
        }
    }
}
