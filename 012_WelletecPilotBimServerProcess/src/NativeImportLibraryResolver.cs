/*
 * Registers, once per process, a DllImport resolver for this assembly that maps the converter's
 * import name to its Windows or Linux file name. Any other name, or the converter name on another
 * platform, gets IntPtr.Zero, which hands loading back to the runtime's default search.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Welletec.Pilot.BimServer.Process;

/// <summary>
/// Библиотека добавляет резольвер для динамической подгрузки динамических библиотек сборки, <br />
/// так как иначе нативные библиотеки не грузятся т.к. имеют неверный префикс/суффикс
/// </summary>
internal static class NativeImportLibraryResolver
{
    private const string IFC_CONVERTER_LIBRARY = "IfcC3DConverter";

    private static bool _isInit = false;
    private static readonly object Locker = new();

    /// <summary>
    /// Инициализирует резольвер
    /// </summary>
    public static void Init()
    {
        lock (Locker)
        {
            // SetDllImportResolver throws if this assembly already has a resolver, so the flag,
            // checked under the lock, turns repeat or concurrent calls into no-ops.
            if (_isInit)
            {
                return;
            }

            NativeLibrary.SetDllImportResolver(typeof(NativeImportLibraryResolver).Assembly, DllImportResolver);

            _isInit = true;
        }
    }

    private static IntPtr DllImportResolver(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
    {
        if (libraryName == IFC_CONVERTER_LIBRARY)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // NativeLibrary.Load throws if the file cannot be found, so a missing converter
                // surfaces as a load error instead of falling back to the default search.
                return NativeLibrary.Load("Welletec.Pilot.BimServer.IfcC3DConverter.dll", assembly, searchPath);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return NativeLibrary.Load("libIfcC3DConverter.so", assembly, searchPath);
            }
        }

        return IntPtr.Zero;
    }
}
