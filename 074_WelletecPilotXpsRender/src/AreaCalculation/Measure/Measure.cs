/*
 * Describes one unit of measurement by a display name, an optional short symbol and a conversion
 * factor.
 */
namespace Welletec.Pilot.XpsRender.AreaCalculation.Measure
{
    /// <summary>
    /// Measure contains Name, ShortName and value for scale string.
    /// </summary>
    public class Measure
    {
        public string Name;
        public double Value;
        private string _shortName;

        public string ShortName
        {
            // A null or empty short name falls back to Name, so assigning an empty string restores
            // the full name as the label.
            get => string.IsNullOrEmpty(_shortName) ? Name : _shortName;
            set => _shortName = value;
        }

        public Measure()
        {
        }

        public Measure(string name, double value)
        {
            Name = name;
            Value = value;
        }

        public Measure(string name, string shortName, double value) : this(name, value)
        {
            ShortName = shortName;
        }

        public override string ToString() => Name;
    }
}
