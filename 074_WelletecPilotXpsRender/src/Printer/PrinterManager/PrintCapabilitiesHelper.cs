/*
 * Gets media sizes from a native PrintCapabilities.dll. The static constructor preloads the DLL
 * from an x64 or x86 folder matching the process, so the DllImport by bare file name binds to that
 * loaded copy. GetPrintCapabilities then reads the native array into PageMediaSize objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Printing;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.XpsRender.Printer.PrinterManager
{
    public static class PrintCapabilitiesHelper
    {
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr LoadLibrary(string fileName);

        private const string PRINT_CAPABILITIES_DLL = "PrintCapabilities.dll";

        [DllImport(PRINT_CAPABILITIES_DLL, CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr GetPrintCapabilitiesByName(
            [MarshalAs(UnmanagedType.I4)] ref int count,
            [MarshalAs(UnmanagedType.LPStr)] string printerName,
            [MarshalAs(UnmanagedType.LPStr)] string portName);

        /// <summary>
        /// Field order and types must match the native struct, because PtrToStructure copies each
        /// array element by this layout.
        /// </summary>
        internal struct PrintInfo
        {
            public double Width;
            public double Height;
            public string PaperName;
        }

        static PrintCapabilitiesHelper()
        {
            var entryAssemblyPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // An exception here fails type initialization, so every later call into this class
            // throws.
            if (string.IsNullOrEmpty(entryAssemblyPath))
                throw new InvalidOperationException();

            var dllFile = PrintCapabilitiesDllPath(entryAssemblyPath);
            if (!File.Exists(dllFile))
            {
                // Falls back to the same subfolder under the application base directory when the
                // DLL is missing beside this assembly.
                dllFile = PrintCapabilitiesDllPath(AppDomain.CurrentDomain.BaseDirectory);
            }

            LoadLibrary(dllFile);
        }

        public static string PrintCapabilitiesDllPath(string directory)
        {
            return Path.Combine(directory, Environment.Is64BitProcess ? "x64" : "x86", PRINT_CAPABILITIES_DLL);
        }

        public static List<PageMediaSize> GetPrintCapabilities(PrintQueue printQueue)
        {
            var list = new List<PageMediaSize>();
            try
            {
                var count = 0;
                var structSize = Marshal.SizeOf(typeof(PrintInfo));
                var port = "LPT1";

                var buffer = GetPrintCapabilitiesByName(ref count, printQueue.FullName, port);
                // The native call sets count. Elements are read as a contiguous array, each at
                // buffer plus structSize times index.
                for (var index = 0; index < count; ++index)
                {
                    var printInfo = (PrintInfo)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + structSize * index), typeof(PrintInfo));
                    var paperName = PaperFormatHelper.GetPageMediaSizeName(printInfo.PaperName);

                    // Names that map to zero, PageMediaSizeName.Unknown, are left out.
                    if (paperName == 0)
                        continue;

                    list.Add(new PageMediaSize(paperName, printInfo.Width, printInfo.Height));
                }
            }
            catch { }
            // Any failure, including a missing DLL, is swallowed, and the method returns the sizes
            // gathered so far, possibly none.
            return list;
        }
    }

}
