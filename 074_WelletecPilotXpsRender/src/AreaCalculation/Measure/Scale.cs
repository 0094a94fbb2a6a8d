namespace Welletec.Pilot.XpsRender.AreaCalculation.Measure
{
    /// <summary>
    /// Scale contains Name and value for scale string.
    /// </summary>
    public class Scale
    {
        /// <summary>
        /// Value is the divisor-style ratio, e.g. "1:50" holds 50.
        /// </summary>
        public string Name;
        public double Value;

        public Scale()
        {
        }

        public Scale(string name, double value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// The list display shows Name.
        /// </summary>
        public override string ToString() => Name;
    }
}
