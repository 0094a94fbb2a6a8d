/*
 * Defines a contract exposing one read-only Boolean flag, ContentOnly.
 */
using System;

namespace Welletec.Pilot.Client.Xps.MultiSelect.FileSaver
{
    public interface ISaveXpsOptions
    {
        Boolean ContentOnly { get; }
    }
}
