/*
 * A validation rule that passes only when the binding's data item is a UserStateAttributeOptions
 * whose StateMachine is set and has a non-empty Id. Every other case fails with the
 * string-cannot-be-empty message.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using Welletec.Pilot.MyAdmin.Types.AttributeEditDialog.AttributeOptions;
using Welletec.Pilot.VisualElements.Properties;

namespace Welletec.Pilot.MyAdmin
{
    class EmptyStateMachineValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var result = new ValidationResult(false, Resources.StringCanNotBeEmpty);
            // The value is a BindingExpression only when the rule runs at the UpdatedValue or
            // CommittedValue step. At any other step the rule fails here.
            var expression = value as BindingExpression;
            if (expression == null)
            {
                return result;
            }
            var options = expression.DataItem as UserStateAttributeOptions;
            if (options == null)
            {
                return result;
            }
            if (options.StateMachine != null && options.StateMachine.Id != System.Guid.Empty)
            {
                return ValidationResult.ValidResult;
            }
            return result;
        }
    }
}
