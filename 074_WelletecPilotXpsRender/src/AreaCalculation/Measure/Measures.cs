/*
 * Supplies the fixed scale, unit and accuracy lists that settings classes bind to as selection
 * lists. Length and area lists come in matching pairs, with area factors being the squares of the
 * length factors, and all unit factors are relative to the millimetre.
 */
using System.Collections.ObjectModel;
using Welletec.Pilot.XpsRender.Properties;

namespace Welletec.Pilot.XpsRender.AreaCalculation.Measure
{
    /// <summary>
    ///     All measurement units and styles.
    /// </summary>
    public static class Measures
    {
        /// <summary>
        /// Appended to unit names to form the area labels; the character is a superscript two. IN
        /// and FT are the prime marks used as short symbols for inch and foot.
        /// </summary>
        public const char DEGREE = '\u00B2';
        public const char IN = '\u2033';     // INCH
        public const char FT = '\u2032';     // FEET

        /// <summary>
        /// Value is the second number of the ratio label, e.g. "1:2.5" gives 2.5. Names must stay
        /// unique, since default lookups match on them.
        /// </summary>
        public static readonly ObservableCollection<Scale> LengthScaleList = new ObservableCollection<Scale>
        {
            new Scale("1:1", 1.0),
            new Scale("1:2", 2.0),
            new Scale("1:2.5", 2.5),
            new Scale("1:4", 4.0),
            new Scale("1:5", 5.0),
            new Scale("1:10", 10.0),
            new Scale("1:15", 15.0),
            new Scale("1:20", 20.0),
            new Scale("1:25", 25.0),
            new Scale("1:40", 40.0),
            new Scale("1:50", 50.0),
            new Scale("1:75", 75.0),
            new Scale("1:100", 100.0),
            new Scale("1:200", 200.0),
            new Scale("1:400", 400.0),
            new Scale("1:500", 500.0),
            new Scale("1:800", 800.0),
            new Scale("1:1000", 1000.0),
            new Scale("1:2000", 2000.0)
        };

        /// <summary>
        /// Each Value squares the matching length scale, because areas grow by the square of a
        /// linear ratio: "1:20" gives 20 × 20 = 400.
        /// </summary>
        public static readonly ObservableCollection<Scale> AreaScaleList = new ObservableCollection<Scale>
        {
            new Scale("1:1", 1.0),
            new Scale("1:2", 4.0),
            new Scale("1:2.5", 6.25),
            new Scale("1:4", 16.0),
            new Scale("1:5", 25.0),
            new Scale("1:10", 100.0),
            new Scale("1:15", 225.0),
            new Scale("1:20", 400.0),
            new Scale("1:25", 625.0),
            new Scale("1:40", 1600.0),
            new Scale("1:50", 2500.0),
            new Scale("1:75", 5625.0),
            new Scale("1:100", 10000.0),
            new Scale("1:200", 40000.0),
            new Scale("1:400", 160000.0),
            new Scale("1:500", 250000.0),
            new Scale("1:800", 640000.0),
            new Scale("1:1000", 1000000.0),
            new Scale("1:2000", 4000000.0)
        };

        /// <summary>
        /// Value is how many of the unit make up one millimetre, e.g. 1 mm = 0.1 cm = 0.0393701 in,
        /// with the millimetre at 1.0 as the base.
        /// </summary>
        public static readonly ObservableCollection<Measure> LengthMeasureList = new ObservableCollection<Measure>
        {
            new Measure(Resources.Millimeter, 1.0),
            new Measure(Resources.Centimeter, 0.1),
            new Measure(Resources.Meter, 0.001),
            new Measure(Resources.Kilometer, 0.000001),
            new Measure(Resources.Inch, IN.ToString(), 0.0393701),
            new Measure(Resources.Foot, FT.ToString(), 0.00328084),
        };

        /// <summary>
        /// The factors per square millimetre square the length factors, e.g. 0.1² = 0.01 cm² and
        /// 0.0393701² ≈ 0.00155 in².
        /// </summary>
        public static readonly ObservableCollection<Measure> AreaMeasureList = new ObservableCollection<Measure>
        {
            new Measure(Resources.Millimeter + DEGREE, 1.0),
            new Measure(Resources.Centimeter + DEGREE, 0.01),
            new Measure(Resources.Meter + DEGREE, 0.000001),
            new Measure(Resources.Kilometer + DEGREE, 0.000000000001),
            new Measure(Resources.Inch + DEGREE, 0.00155),
            new Measure(Resources.Foot + DEGREE, 0.000010764),
        };

        /// <summary>
        /// Value is the count of decimal places in the Name pattern, so "0.00" pairs with 2.
        /// </summary>
        public static readonly ObservableCollection<Accuracy> AccuracyList = new ObservableCollection<Accuracy>
        {
            new Accuracy("0", 0),
            new Accuracy("0.0", 1),
            new Accuracy("0.00", 2),
            new Accuracy("0.000", 3)
        };
    }
}
