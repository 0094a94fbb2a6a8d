/*
 * A line segment from (X1,Y1) to (X2,Y2). ToString writes each coordinate with two decimals in
 * invariant culture, e.g. 1.5, 2, 3, 4 gives "1.50,2.00;3.00,4.00;".
 */
using System;
using System.Globalization;

namespace Welletec.Pilot.Client.Controls
{
    public class LineItem
    {
        public Double X1 { get; set; }
        public Double Y1 { get; set; }
        public Double X2 { get; set; }
        public Double Y2 { get; set; }

        public override string ToString()
        {
            return String.Format("{0},{1};{2},{3};", X1.ToString("F", CultureInfo.InvariantCulture), Y1.ToString("F", CultureInfo.InvariantCulture),
                X2.ToString("F", CultureInfo.InvariantCulture), Y2.ToString("F", CultureInfo.InvariantCulture));
        }
    }

}
