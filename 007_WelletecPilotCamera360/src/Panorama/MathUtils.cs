/*
 * Converts angles between degrees and radians for the panorama camera and sphere code.
 */
using System;

namespace Welletec.Pilot.Camera360.Panorama
{
    class MathUtils
    {
        public static double Deg2Rad(double degrees)
        {
            return degrees / 180 * Math.PI;
        }

        public static double Rad2Deg(double radians)
        {
            return 180 / Math.PI * radians;
        }
    }
}
