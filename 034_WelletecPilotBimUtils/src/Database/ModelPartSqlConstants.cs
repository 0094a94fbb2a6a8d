/*
 * yyyyMMddHHmmssFFF runs from year down to fractional seconds, and FFF drops trailing zeros.
 */
namespace Welletec.Pilot.BimUtils.Database
{
    public static class ModelPartSqlConstants
    {
        public const string DATE_FORMAT = "yyyyMMddHHmmssFFF";
    }
}
