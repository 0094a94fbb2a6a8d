/*
 * Holds two fixed string prefixes and a version string kept in a writable static field.
 */
namespace Welletec.Pilot.SDK
{
    public class FacsimileConstants
    {
        public const string FACSIMILE = "PILOT_FACSIMILE_";
        public const string FACSIMILE_IMAGE = "PILOT_IMAGE_FACSIMILE_";
        public static string Version = "1";
    }
}
