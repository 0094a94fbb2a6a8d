/*
 * Integer version of the spin-edit validation rule. It supplies localized messages: a range-error
 * format string, and a parse error built by inserting the "integer expected" text into the
 * wrong-input format string.
 */
using Welletec.Pilot.Theme.Controls.SpinEdit;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class SpinValidationRule : SpinValidationRuleBase
    {
        public override string RangeErrorFormatString { get; }
            = Properties.Resources.IntegerRangeValidationErrorMessage;
        /// <summary>
        /// Property initializers run when the rule is constructed, so the resource text is fixed by
        /// the culture in effect at that moment.
        /// </summary>
        public override string ParseErrorString { get; } = 
            string.Format(Welletec.Pilot.VisualElements.Properties.Resources.WrongInputStringFormatString, Welletec.Pilot.VisualElements.Properties.Resources.IntegerStringExpceted);
    }
}
