/*
 * Which pages to print: all of them, the current page, or a range the user enters.
 */
namespace Welletec.Pilot.XpsRender.Printer.Common
{
    public enum PrintPageRange
    {
        AllPages = 0,
        CurrentPage = 1,
        UserPages = 2
    }
}
