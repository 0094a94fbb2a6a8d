using System;

namespace Welletec.Pilot.BimUtils
{
    public static class MathHelpers
    {
        private const double Tolerance = 1e-6;

        /// <summary>
        /// Whether two placements (row-major 4x4 matrices, translation in the last row; or 3x4 with
        /// the translation last) move by the same offset. Two missing placements are equal; one
        /// missing is not.
        /// </summary>
        public static bool IsTranslationsEqual(double[] first, double[] second)
        {
            if (first == null || second == null)
                return first == null && second == null;
            var a = TranslationStart(first);
            var b = TranslationStart(second);
            if (a < 0 || b < 0)
                return false;
            for (var i = 0; i < 3; i++)
            {
                if (Math.Abs(first[a + i] - second[b + i]) > Tolerance)
                    return false;
            }
            return true;
        }

        private static int TranslationStart(double[] matrix)
        {
            if (matrix.Length >= 16)
                return 12;
            if (matrix.Length == 12)
                return 9;
            return -1;
        }
    }
}
