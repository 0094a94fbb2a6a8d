/*
 * READING_LINE is a const, so its value is compiled into each caller, and changing it means
 * rebuilding them.
 */
namespace Welletec.Pilot.XpsRender.Compare
{
	public static class CompareLayout
	{
        public const double READING_LINE = 0.35;
	}
}
