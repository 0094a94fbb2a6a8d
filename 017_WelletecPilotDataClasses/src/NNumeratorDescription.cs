/*
 * Wraps a NumeratorDescription and exposes its DescriptionName and FormatString as read-only
 * values taken once in the constructor, while ToString defers to the wrapped object.
 */
namespace Welletec.Pilot.DataClasses
{
    public class NNumeratorDescription
    {
        private readonly NumeratorDescription _description;

        public NNumeratorDescription(NumeratorDescription description)
        {
            this._description = description;
            DescriptionName = description.DescriptionName;
            FormatString = description.FormatString;
        }

        public string DescriptionName { get; }

        public string FormatString { get; }

        public override string ToString()
        {
            return _description.ToString();
        }
    }
}
