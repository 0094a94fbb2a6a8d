/*
 * Holds the schema version that BimModelCheckWriter stamps into each new results database.
 */
namespace Welletec.Pilot.BimUtils.BimModelChecker
{
    public class BimModelCheckConstants
    {
        public const int ACTUAL_VERSION = 1;
    }
}
