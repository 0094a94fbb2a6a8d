/*
 * Finds a dependency assembly by its simple name during assembly resolution. It probes the entry
 * assembly's folder first and the given extension folder second. In each folder ResolveCore tries
 * the file directly, then inside an x64 or x86 subfolder picked by process bitness. The first
 * match is loaded with Assembly.LoadFrom, and null means no folder held it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Welletec.Pilot.Common.Extensions
{
    /// <summary>
    /// Загружает dll, расположенные в подкаталоге x64/x86
    /// </summary>
    public static class ExtensionAssemblyResolver
    {
        private const string DLL_EXTENSION       = ".dll";

        public static Assembly Resolve(string extensionDirectory, ResolveEventArgs args)
        {   
            var assemblyName = args.Name.Split(',').FirstOrDefault();

            if (String.IsNullOrEmpty(assemblyName))
                return null;

            string assemblyFileName = assemblyName + DLL_EXTENSION;

            // GetEntryAssembly can return null, and then only the extension folder is probed.
            var entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly != null)
            {
                var entryDirectory = Path.GetDirectoryName(entryAssembly.Location);
                if (entryDirectory != null)
                {
                    var resolvedAssembly = ResolveCore(entryDirectory, assemblyFileName);
                    if (resolvedAssembly != null)
                        return resolvedAssembly;
                }
            }
            
            return ResolveCore(extensionDirectory, assemblyFileName);
        }

        private static Assembly ResolveCore(string directory, string assemblyFileName)
        {
            var assemblyPath = Path.Combine(directory, assemblyFileName);
            if (File.Exists(assemblyPath))
                return Assembly.LoadFrom(assemblyPath);

            // A 64-bit process looks in x64 and a 32-bit process looks in x86.
            string subDirectoryName  = Environment.Is64BitProcess ? "x64" : "x86";
            assemblyPath = Path.Combine(directory, subDirectoryName, assemblyFileName);
            if (File.Exists(assemblyPath))
                return Assembly.LoadFrom(assemblyPath);

            return null;
        }
    }
}
