/*
 * Declares integer enums for file association queries. Assocf is a set of bit flags that can be
 * combined, while Assockey, Assocdata and Assocstr are plain numbered codes.
 */
using System;

namespace Welletec.Pilot.BimViewer.Tools.FileAssociation
{
    /// <summary>
    /// [Flags] lets members be OR'ed together. For example, Verify | Notruncate gives 0x60, and
    /// None (0) means no flag is set.
    /// </summary>
    [Flags]
    public enum Assocf
    {
        None = 0x00000000,

        InitNoremapclsid = 0x00000001,

        InitByexename = 0x00000002,

        /// <summary>
        /// This has the same value, 0x2, as InitByexename, so at run time the two names are one bit
        /// and cannot be told apart.
        /// </summary>
        OpenByexename = 0x00000002,

        InitDefaulttostar = 0x00000004,

        InitDefaulttofolder = 0x00000008,

        Nousersettings = 0x00000010,

        Notruncate = 0x00000020,

        Verify = 0x00000040,

        Remaprundll = 0x00000080,

        Nofixups = 0x00000100,

        Ignorebaseclass = 0x00000200,

        InitIgnoreunknown = 0x00000400
    }

    /// <summary>
    /// Values run from 1 to 4 with no zero member, so default(Assockey) is not a named value. The
    /// same holds for Assocdata (1 to 6) and Assocstr (1 to 0x10).
    /// </summary>
    internal enum Assockey
    {
        Shellexecclass = 0x00000001,

        App = 0x00000002,

        Class = 0x00000003,

        Baseclass = 0x00000004
    }

    internal enum Assocdata
    {
        Msidescriptor = 0x00000001,

        Noactivatehandler = 0x00000002,

        Queryclassstore = 0x00000003,

        Hasperuserassoc = 0x00000004,

        Editflags = 0x00000005,

        Value = 0x00000006
    }

    /// <summary>
    /// Determines the string type returned by the function.
    /// </summary>
    public enum Assocstr
    {
        Command = 0x00000001,

        Executable = 0x00000002,

        Friendlydocname = 0x00000003,

        Friendlyappname = 0x00000004,

        Noopen = 0x00000005,

        Shellnewvalue = 0x00000006,

        Ddecommand = 0x00000007,

        Ddeifexec = 0x00000008,

        Ddeapplication = 0x00000009,

        Ddetopic = 0x0000000A,

        Infotip = 0x0000000B,

        Quicktip = 0x0000000C,

        Tileinfo = 0x0000000D,

        Contenttype = 0x0000000E,

        Defaulticon = 0x0000000F,

        Shellextension = 0x00000010
    }
}
