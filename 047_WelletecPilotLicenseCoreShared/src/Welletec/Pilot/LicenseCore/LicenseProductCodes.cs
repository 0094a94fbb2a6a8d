/*
 * Holds string identifiers for licensed products and for the licenses that cover them. Because
 * they are const, their values are compiled into every assembly that reads them, so a changed
 * value reaches those callers only after they are rebuilt.
 */
namespace Welletec.Pilot.LicenseCore
{
    public static class LicenseProducts
    {
        public const string PILOT_ENTERPRISE = "pilot-ice_enterprise";
        public const string PILOT_ICE = "pilot-ice";
        public const string PILOT_ECM = "pilot-ecm";
        public const string PILOT_STORAGE = "storage";
        public const string RENGA_ARCHITECTURE = "renga-architecture";
        public const string RENGA_CONSTRUCTION = "renga-construction";
        public const string RPM = "rpm";
        public const string _8D = "8D";
        public const string _8D_PROF = "8D Prof";

    }

    public static class Licenses
    {
        public const string PILOT = "pilot-license";
        /// <summary>
        /// RENGA holds the same text as LicenseProducts.PILOT_ECM, so a check by string value
        /// cannot tell the two apart.
        /// </summary>
        public const string RENGA = "pilot-ecm";
        public const string _8D = "8d-license";
    }
}
