namespace Welletec.Pilot.XpsRender.AreaCalculation.Measure
{
    /// <summary>
    /// Accuracy contains Name and value for accuracy string.
    /// </summary>
    public class Accuracy
    {
        public string Name;
        /// <summary>
        /// Value is the number of decimal places; Name is the matching format pattern, e.g. "0.00"
        /// for 2.
        /// </summary>
        public int Value;

        public Accuracy()
        {
        }

        public Accuracy(string name, int value)
        {
            Name = name;
            Value = value;
        }

        public override string ToString()
        {
            // Shown in selection lists.
            return Name;
        }
    }
}
