/*
 * Declares the Windows Shell IQueryAssociations COM interface, so managed code can query file-type
 * associations through the shell object that the Guid identifies.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Welletec.Pilot.BimViewer.Tools.FileAssociation
{
    [ComImport]
    [Guid("c46ca590-3c3f-11d2-bee6-0000f805ca57")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IQueryAssociations
    {
        /// <summary>
        /// Keep the members in this order. With InterfaceIsIUnknown the runtime maps each method to
        /// a vtable slot by its position, so reordering or inserting a method would call the wrong
        /// native function.
        /// </summary>
        void Init([In] Assocf flags, [In, MarshalAs(UnmanagedType.LPWStr)] string pszAssoc, [In] UIntPtr hkProgid, [In] IntPtr hwnd);

        /// <summary>
        /// pcchOut passes the capacity of pwszOut in characters and receives back the length the
        /// shell reports.
        /// </summary>
        void GetString([In] Assocf flags, [In] Assocstr str, [In, MarshalAs(UnmanagedType.LPWStr)] string pwszExtra, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszOut, [In, Out] ref int pcchOut);

        void GetKey([In] Assocf flags, [In] Assockey str, [In, MarshalAs(UnmanagedType.LPWStr)] string pwszExtra, out UIntPtr phkeyOut);

        void GetData([In] Assocf flags, [In] Assocdata data, [In][MarshalAs(UnmanagedType.LPWStr)] string pwszExtra, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4), Out] out byte[] pvOut, [In, Out] ref int pcbOut);
    }
}
