/*
 * Holds string identifiers for three licence kinds as compile-time constants.
 */
namespace Welletec.Pilot.LicenseCoreShared
{
    public static class Licenses
    {
        public const string PILOT = "pilot-license";
        public const string RENGA = "renga-license";
        public const string _8D = "8d-license";
    }
}
