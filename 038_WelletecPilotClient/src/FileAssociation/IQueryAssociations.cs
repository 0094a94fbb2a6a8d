/*
 * COM interop declaration of the shell association query interface, used to read association
 * strings, keys and data for a file type through .NET calls. Because it binds by IUnknown vtable,
 * the four methods must stay in the order shown. Adding, removing or reordering them would invoke
 * the wrong native slot.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Welletec.Pilot.Client.FileAssociation
{
    /// <summary>
    /// The GUID must equal the native interface identifier. InterfaceIsIUnknown means no IDispatch
    /// methods precede these in the vtable.
    /// </summary>
    [Guid("c46ca590-3c3f-11d2-bee6-0000f805ca57")]
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IQueryAssociations
    {
        void Init([In] Assocf flags,   
                  [In] [MarshalAs(UnmanagedType.LPWStr)] string pszAssoc,
                  [In] UIntPtr hkProgid, 
                  [In] IntPtr hwnd);

        /// <summary>
        /// pcchOut is in/out: it carries the StringBuilder's capacity in and the resulting length
        /// back, so the builder must be sized before the call.
        /// </summary>
        void GetString([In] Assocf flags,
                       [In] Assocstr str,
                       [In] [MarshalAs(UnmanagedType.LPWStr)] string pwszExtra,
                       [Out] [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszOut,
                       [In] [Out] ref int pcchOut);

        void GetKey([In] Assocf flags, [In] Assockey str, [In] [MarshalAs(UnmanagedType.LPWStr)] string pwszExtra, out UIntPtr phkeyOut);

        /// <summary>
        /// SizeParamIndex = 4 sizes the pvOut array from the fifth parameter, pcbOut.
        /// </summary>
        void GetData([In] Assocf flags,
                             [In] Assocdata data,
                             [In] [MarshalAs(UnmanagedType.LPWStr)] string pwszExtra,
                             [Out] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] out byte[] pvOut,
                             [In] [Out] ref int pcbOut);
    }
}
