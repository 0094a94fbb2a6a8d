/*
 * Three usages that DocumentFilesContext stores, numbered 0 to 2 by default.
 */
namespace Welletec.Pilot.SDK
{
    public enum DocumentFilesUsage
    {
        Document,
        NonAutoDatastream,
        Templates
    }
}
