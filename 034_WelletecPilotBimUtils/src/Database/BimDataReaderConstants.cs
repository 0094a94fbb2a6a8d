/*
 * Defines one integer constant, ACTUAL_BM_VERSION, set to 2.
 */
namespace Welletec.Pilot.BimUtils.Database
{
    public class BimDataReaderConstants
    {
        public const int ACTUAL_BM_VERSION = 2;
    }
}
