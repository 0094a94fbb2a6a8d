/*
 * Immutable pair of a display text and an underlying value; ToString returns the display text, so
 * string conversion shows it rather than the value.
 */
namespace Welletec.Pilot.Common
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

        public override string ToString()
        {
            return DisplayValue;
        }
    }
}
