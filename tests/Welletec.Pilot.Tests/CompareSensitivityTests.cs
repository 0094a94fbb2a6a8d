/*
 * Checks that the sensitivity set through DiffOptionsProvider decides how large an ink change
 * InkDifference.Find reports. Two squares that differ only in ink level are compared at each
 * level. The setting is static and outlives the test, so the finally block always puts back the
 * Medium default that the first assertion expects.
 */
using Welletec.Pilot.DocumentComparer.OverlayEngine;
using Xunit;

namespace Welletec.Pilot.Tests
{
    // The overlay compare's sensitivity menu (038 ModelComparator): the level it sets is the ink
    // change the restarted comparison counts as a difference.
    public class CompareSensitivityTests
    {
        /// <summary>
        /// Draws an 8×8 block of the given ink, at columns and rows 4 to 11, on an otherwise zero
        /// 32×32 image, so two squares differ only in ink level.
        /// </summary>
        private static InkImage Square(byte ink)
        {
            var pixels = new byte[32 * 32];
            for (var y = 4; y < 12; y++)
                for (var x = 4; x < 12; x++)
                    pixels[y * 32 + x] = ink;
            return new InkImage(32, 32, pixels);
        }

        [Fact]
        public void Sensitivity_chosen_sets_the_ink_change_that_differs()
        {
            try
            {
                // At Medium a gap of 60 (200 against 140) is not reported, but a gap of 90 (230
                // against 140) is.
                Assert.Equal(DiffSensitivity.Medium, DiffOptionsProvider.GetSensitivity());
                Assert.Empty(InkDifference.Find(Square(200), Square(140)));
                Assert.Single(InkDifference.Find(Square(230), Square(140)));

                DiffOptionsProvider.SetSensitivity(DiffSensitivity.Strict);
                // Strict reports the same gap of 60 that Medium ignored.
                Assert.Single(InkDifference.Find(Square(200), Square(140)));

                DiffOptionsProvider.SetSensitivity(DiffSensitivity.Soft);
                Assert.Equal(DiffSensitivity.Soft, DiffOptionsProvider.GetSensitivity());
                // Soft ignores the gap of 90 and reports only the larger gap of 115 (255 against
                // 140).
                Assert.Empty(InkDifference.Find(Square(230), Square(140)));
                Assert.Single(InkDifference.Find(Square(255), Square(140)));
            }
            finally
            {
                DiffOptionsProvider.SetSensitivity(DiffSensitivity.Medium);
            }
        }
    }
}
