/*
 * Lists autoimport sources; Unknown comes first, so it is the default value, 0.
 */
namespace Welletec.Pilot.SDK
{
    public enum AutoimportSource
    {
        Unknown,
        Printer,
        XpsPrinter,
        Folder
    }
}
