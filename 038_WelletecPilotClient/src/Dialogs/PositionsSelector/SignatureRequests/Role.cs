/*
 * Pairs a role's displayed text with its underlying value.
 */
namespace Welletec.Pilot.Client.Dialogs.PositionsSelector.SignatureRequests
{
    public class Role
    {
        public string DisplayValue { get; private set; }
        public string Value { get; private set; }

        public Role(string displayValue, string value)
        {
            DisplayValue = displayValue;
            Value = value;
        }

        /// <summary>
        /// Returns the display text, so default text rendering shows it instead of the type name.
        /// </summary>
        public override string ToString()
        {
            return DisplayValue;
        }
    }
}
