using System;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.BimServer.Process.Data
{
    /// <summary>
    /// Calls into the native converter IfcC3DConverter, which NativeImportLibraryResolver maps to
    /// its file on each platform. The library is not in the source, so every call fails with
    /// DllNotFoundException where it is not installed.
    /// </summary>
    internal static class IfcNativeMethods
    {
        private const string IFC_CONVERTER_LIBRARY = "IfcC3DConverter";

        [DllImport(IFC_CONVERTER_LIBRARY, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void ParseLazFile(string sourceFilePath, string targetFilePath, Guid sourceId, ProgressCallback progressCallback);
    }
}
