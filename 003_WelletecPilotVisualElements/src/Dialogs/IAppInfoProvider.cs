/*
 * Supplies dialogs with log folder, product, operating system and exception descriptions, plus a
 * settable list of exception types.
 */
using System;

namespace Welletec.Pilot.VisualElements.Dialogs
{
    public interface IAppInfoProvider
    {
        Type[] FilteredExceptions { get; set; }
        string GetLogFolder();
        string GetProductInfo();
        string GetOperatingSystemInfo();
        string GetExceptionInfo(Exception e);
    }
}
